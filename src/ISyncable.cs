/*
 * Contract for objects exposing a data path, public and private key-value data, and a reset from
 * such blocks.
 */
using System.Collections.Generic;

public interface ISyncable
{
    string DataPath();
    Dictionary<string, object> PrivateData { get; }
    Dictionary<string, object> PublicData { get; }
    void ResetData(IDictionary<string, object> publicDataBlock, IDictionary<string, object> privateDataBlock);
}
