    /*
     * Records old-to-new primary-key renames and checks that they stay one-to-one in both
     * directions. Each key is identified by a JSON string of its column values sorted by column
     * name, and KeyValues maps that string back to the PrimaryKeyData.
     */
    using System;
    using System.Collections.Generic;
    using System.Linq;

    namespace PantheonApi.Contracts.DataContracts
    {
        public class PrimaryKeyDataChanges
        {
            public PrimaryKeyDataChanges()
            {
                OldToNewChanges = new Dictionary<string, string>();
                NewToOldChanges = new Dictionary<string, string>();
                KeyValues = new Dictionary<string, PrimaryKeyData>();
            }
            public Dictionary<string, string> OldToNewChanges { get; private set; }
            public Dictionary<string, string> NewToOldChanges { get; private set; }
            public Dictionary<string, PrimaryKeyData> KeyValues { get; private set; }

            public void Add(PrimaryKeyData oldKeyValue, PrimaryKeyData newKeyValue)
            {
                System.Web.Script.Serialization.JavaScriptSerializer JSSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();

                // Ordering by column name gives one string for each set of values, whatever order
                // they were added in.
                var oldStringData = JSSerializer.Serialize(oldKeyValue.Values.OrderBy(v => v.Key).ToList());
                var newStringData = JSSerializer.Serialize(newKeyValue.Values.OrderBy(v => v.Key).ToList());

                // KeyValues is filled before the checks below, so keys from a call that then
                // throws stay in it.
                if (!KeyValues.ContainsKey(oldStringData))
                {
                    KeyValues.Add(oldStringData, oldKeyValue);
                }
                if (!KeyValues.ContainsKey(newStringData))
                {
                    KeyValues.Add(newStringData, newKeyValue);
                }

                // Repeating the same old-to-new pair is a no-op; mapping old key A to B and later
                // to C throws.
                if (!OldToNewChanges.ContainsKey(oldStringData))
                {
                    OldToNewChanges.Add(oldStringData, newStringData);
                }
                else if (OldToNewChanges[oldStringData] != newStringData)
                {
                    throw new ArgumentException("Undeterministic primary key changes. Same key changed to two different values. Extra key identifier needed!");
                }
                // The reverse check stops two different old keys from being renamed to the same
                // new key.
                if (!NewToOldChanges.ContainsKey(newStringData))
                {
                    NewToOldChanges.Add(newStringData, oldStringData);
                }
                else if (NewToOldChanges[newStringData] != oldStringData)
                {
                    throw new ArgumentException("Undeterministic primary key changes. Same key changed to two different values. Extra key identifier needed!");
                }
            }
        }
    }
