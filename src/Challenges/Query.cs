using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// A query the server runs over stored records; ToJson gives what is sent.
/// </summary>
public interface IQueryConditionBuilder
{
    string ToJson();
}

namespace Challenges
{
    /// <summary>
    /// Builds server queries: Where("STARTDATE").LessThan(now).And(other).SortOn("STARTDATE", false).
    /// The JSON is one object: each field maps to its conditions ("$gt", "$lt", numbers), and
    /// "$sort" maps the sort field to 1 (ascending) or -1 (descending), e.g.
    /// {"STARTDATE":{"$lt":1700000000},"ENDDATE":{"$gt":1700000000},"$sort":{"STARTDATE":-1}}.
    /// </summary>
    public static class Query
    {
        public static Builder Where(string field)
        {
            return new Builder(field);
        }

        public class Builder : IQueryConditionBuilder
        {
            // Field -> (operator -> value), in the order written.
            readonly List<KeyValuePair<string, List<KeyValuePair<string, long>>>> _conditions =
                new List<KeyValuePair<string, List<KeyValuePair<string, long>>>>();
            readonly string _field;
            string _sortField;
            bool _sortAscending;

            public Builder(string field)
            {
                _field = field;
            }

            public Builder GreaterThan(long value)
            {
                return Add(_field, "$gt", value);
            }

            public Builder LessThan(long value)
            {
                return Add(_field, "$lt", value);
            }

            /// <summary>
            /// Adds the other query's conditions (and its sort, unless this one has one).
            /// </summary>
            public Builder And(Builder other)
            {
                // Conditions merge through Add, so where both queries hold the same field and
                // operator, the other query's value wins; a field keeps the place it first had in
                // this query.
                foreach (var field in other._conditions)
                {
                    foreach (var condition in field.Value)
                    {
                        Add(field.Key, condition.Key, condition.Value);
                    }
                }
                if (_sortField == null && other._sortField != null)
                {
                    SortOn(other._sortField, other._sortAscending);
                }
                return this;
            }

            public Builder SortOn(string field, bool ascending)
            {
                _sortField = field;
                _sortAscending = ascending;
                return this;
            }

            public string ToJson()
            {
                var json = new StringBuilder("{");
                bool first = true;
                foreach (var field in _conditions)
                {
                    if (!first) json.Append(',');
                    first = false;
                    json.Append('"').Append(field.Key).Append("\":{");
                    for (int i = 0; i < field.Value.Count; i++)
                    {
                        if (i > 0) json.Append(',');
                        json.Append('"').Append(field.Value[i].Key).Append("\":")
                            .Append(field.Value[i].Value.ToString(CultureInfo.InvariantCulture));
                    }
                    json.Append('}');
                }
                if (_sortField != null)
                {
                    // The comma goes in only after a field; with no conditions the output is
                    // {"$sort":{...}}, and with neither conditions nor sort it is "{}".
                    if (!first) json.Append(',');
                    json.Append("\"$sort\":{\"").Append(_sortField).Append("\":").Append(_sortAscending ? 1 : -1).Append('}');
                }
                return json.Append('}').ToString();
            }

            Builder Add(string field, string op, long value)
            {
                // Find gives a default pair with a null Key when the field is new, which is what
                // the test below relies on.
                var entry = _conditions.Find(x => x.Key == field);
                if (entry.Key == null)
                {
                    entry = new KeyValuePair<string, List<KeyValuePair<string, long>>>(field, new List<KeyValuePair<string, long>>());
                    _conditions.Add(entry);
                }
                // One value per operator: an earlier value for the same field and operator is
                // dropped and the new one goes last, so LessThan(5).GreaterThan(1).LessThan(9)
                // writes {"F":{"$gt":1,"$lt":9}}.
                entry.Value.RemoveAll(x => x.Key == op);
                entry.Value.Add(new KeyValuePair<string, long>(op, value));
                return this;
            }
        }
    }
}
