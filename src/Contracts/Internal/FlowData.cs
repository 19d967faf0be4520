using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PRILALIO.SDK.Contracts.Internal
{
    public class FlowData
    {
        // that will be the ids of the ancestors
        List<string> identifiers;

        // precomputed string representation of the ancestors ids (ex: [id1][id2][id3])
        string idCache;

        public FlowData()
        {
            identifiers = new List<string>();
            PushId();
        }

        public FlowData(string id)
        {
            identifiers = new List<string>();
            PushId(id);
        }

        public FlowData(FlowData data)
        {
            if (data == null) identifiers = new List<string>();
            else identifiers = new List<string>(data.identifiers);
            PushId();
        }

        public FlowData(FlowData data, string id)
        {
            if (data == null) identifiers = new List<string>();
            else identifiers = new List<string>(data.identifiers);
            PushId(id);
        }

        /// <summary>
        /// Gets the id of the flow worker
        /// </summary>
        public string Id { get { return idCache; } }

        /// <summary>
        /// Gets the id for flow children (suppose they're needing to share the same ancestor hierarchy
        /// </summary>
        public string ChildId { get { return string.Format(CultureInfo.InvariantCulture, "{0}[{1}]", Id, GenerateLogId(4)); } }

        private void rebuild()
        {
            var sb = new StringBuilder("");
            foreach (var id in identifiers) sb.AppendFormat("[{0}]", id);
            idCache = sb.ToString();
        }

        /// <summary>
        /// Append a new generated id to the ancestry
        /// </summary>
        public void PushId()
        {
            PushId(GenerateLogId(4));
        }

        /// <summary>
        /// Appends a new id to the ancestry
        /// </summary>
        public void PushId(string id)
        {
            identifiers.Add(id);
            rebuild();
        }

        /// <summary>
        /// Removes the last inserted identifier from the ancestry
        /// </summary>
        public void PopId()
        {
            if (identifiers.Count > 0) identifiers.RemoveAt(identifiers.Count - 1);
            rebuild();
        }

        private static Random random = new Random();

        public static string GenerateLogId(int size = 4)
        {
            string id = random.Next().ToString("X", CultureInfo.InvariantCulture);
            if (id.Length >= size)
            {
                return id.Substring(id.Length - size);
            }

            return id.PadLeft(size, '0');
        }
    }
}
