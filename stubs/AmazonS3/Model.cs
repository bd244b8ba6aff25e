// Stand-in for the Amazon S3 SDK's request and response types.
using System;
using System.Collections.Generic;
using System.IO;
using Amazon.Runtime;

namespace Amazon.S3.Model
{
    public class S3Object
    {
        public string Key { get; set; }
        public DateTime LastModified { get; set; }
        public long Size { get; set; }
    }

    /// <summary>
    /// Has no properties in this stub, unlike the SDK's request, which carries the bucket name and
    /// prefix.
    /// </summary>
    public class ListObjectsRequest
    {
    }

    public class ListObjectsResponse : AmazonWebServiceResponse
    {
        public List<S3Object> S3Objects { get; set; }
    }

    public class GetObjectRequest
    {
    }

    public class GetObjectResponse : AmazonWebServiceResponse
    {
        public Stream ResponseStream { get; set; }
    }

    public class PostObjectRequest
    {
        public RegionEndpoint Region { get; set; }
        public string Bucket { get; set; }
        public string Key { get; set; }
        public Stream InputStream { get; set; }
        public S3CannedACL CannedACL { get; set; }
    }

    public class PostObjectResponse : AmazonWebServiceResponse
    {
    }
}
