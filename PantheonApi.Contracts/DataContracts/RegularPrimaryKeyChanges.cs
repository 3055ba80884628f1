    /*
     * Collects primary-key changes and deletions for the local and central sides and turns them
     * into dictionaries keyed by a canonical JSON string of each key's column values. Changes are
     * PrimaryKeyDataChanges built through its Add method; deletes are plain lists of
     * PrimaryKeyData. The four Get methods share one pattern: serialize each key's values sorted
     * by column name, keep the first PrimaryKeyData seen for each string, and skip later
     * duplicates.
     */
    using System.Collections.Generic;
    using System.Linq;

    namespace PantheonApi.Contracts.DataContracts
    {
        public class RegularPrimaryKeyChanges
        {
            public RegularPrimaryKeyChanges()
            {
                LocalPrimaryKeyChanges = new PrimaryKeyDataChanges();
                LocalPrimaryKeyDeletes = new List<PrimaryKeyData>();
                CentralPrimaryKeyChanges = new PrimaryKeyDataChanges();
                CentralPrimaryKeyDeletes = new List<PrimaryKeyData>();
            }
            public PrimaryKeyDataChanges LocalPrimaryKeyChanges { get; set; }
            public PrimaryKeyDataChanges CentralPrimaryKeyChanges { get; set; }

            public List<PrimaryKeyData> LocalPrimaryKeyDeletes { get; set; }
            public List<PrimaryKeyData> CentralPrimaryKeyDeletes { get; set; }

            /// <summary>
            /// Example: two deletes that both hold the values {Id: 5} give one entry, holding the
            /// first object; the list itself is left unchanged.
            /// </summary>
            public Dictionary<string, PrimaryKeyData> GetLocalPrimaryKeyDeletes()
            {
                System.Web.Script.Serialization.JavaScriptSerializer JSSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                Dictionary<string, PrimaryKeyData> resultDict = new Dictionary<string, PrimaryKeyData>();
                foreach (var deleteKey in LocalPrimaryKeyDeletes)
                {
                    // Sorting by column name makes the string independent of insertion order, so
                    // {B: 2, A: 1} and {A: 1, B: 2} produce the same string.
                    var stringData = JSSerializer.Serialize(deleteKey.Values.OrderBy(v => v.Key).ToList());
                    if (!resultDict.ContainsKey(stringData))
                    {
                        resultDict.Add(stringData, deleteKey);
                    }
                }
                return resultDict;
            }

            /// <summary>
            /// Same as the local version, over the central delete list.
            /// </summary>
            public Dictionary<string, PrimaryKeyData> GetCentralPrimaryKeyDeletes()
            {
                System.Web.Script.Serialization.JavaScriptSerializer JSSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                Dictionary<string, PrimaryKeyData> resultDict = new Dictionary<string, PrimaryKeyData>();
                foreach (var deleteKey in CentralPrimaryKeyDeletes)
                {
                    var stringData = JSSerializer.Serialize(deleteKey.Values.OrderBy(v => v.Key).ToList());
                    if (!resultDict.ContainsKey(stringData))
                    {
                        resultDict.Add(stringData, deleteKey);
                    }
                }
                return resultDict;
            }


            /// <summary>
            /// Merges every key seen locally, changed (old and new) or deleted, into one
            /// dictionary; changes go first, so when a key is both changed and deleted, the
            /// PrimaryKeyData from the changes is kept.
            /// </summary>
            public Dictionary<string, PrimaryKeyData> GetLocalPrimaryKeyValues()
            {
                System.Web.Script.Serialization.JavaScriptSerializer JSSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                Dictionary<string, PrimaryKeyData> resultDict = new Dictionary<string, PrimaryKeyData>();
                //changes
                foreach (var change in LocalPrimaryKeyChanges.KeyValues)
                {
                    // KeyValues was already keyed with the same sorted JSON by
                    // PrimaryKeyDataChanges.Add, so re-serializing normally yields the same key
                    // here.
                    var stringData = JSSerializer.Serialize(change.Value.Values.OrderBy(v => v.Key).ToList());
                    if (!resultDict.ContainsKey(stringData))
                    {
                        resultDict.Add(stringData, change.Value);
                    }
                }
                //deletes
                foreach (var deleteKey in LocalPrimaryKeyDeletes)
                {
                    var stringData = JSSerializer.Serialize(deleteKey.Values.OrderBy(v => v.Key).ToList());
                    if (!resultDict.ContainsKey(stringData))
                    {
                        resultDict.Add(stringData, deleteKey);
                    }
                }
                return resultDict;
            }
            /// <summary>
            /// Mirror of the local merge for the central side, with the same changes-first
            /// precedence.
            /// </summary>
            public Dictionary<string, PrimaryKeyData> GetCentralPrimaryKeyValues()
            {
                System.Web.Script.Serialization.JavaScriptSerializer JSSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                Dictionary<string, PrimaryKeyData> resultDict = new Dictionary<string, PrimaryKeyData>();
                //changes
                foreach (var change in CentralPrimaryKeyChanges.KeyValues)
                {
                    var stringData = JSSerializer.Serialize(change.Value.Values.OrderBy(v => v.Key).ToList());
                    if (!resultDict.ContainsKey(stringData))
                    {
                        resultDict.Add(stringData, change.Value);
                    }
                }
                //deletes
                foreach (var deleteKey in CentralPrimaryKeyDeletes)
                {
                    // A delete whose key already came from the changes, or from an earlier delete,
                    // is skipped.
                    var stringData = JSSerializer.Serialize(deleteKey.Values.OrderBy(v => v.Key).ToList());
                    if (!resultDict.ContainsKey(stringData))
                    {
                        resultDict.Add(stringData, deleteKey);
                    }
                }
                return resultDict;
            }
        }
    }
