/*
 * Defines the fixed catalogue of data kinds that synchronization handles, each as a
 * SynchronizationConcept. Each concept holds an id, a name, whether it stands alone, the names of
 * concepts it depends on, a direction, and database column and table names. Two accessors share
 * these static instances: a dictionary keyed by name for lookup, and a queue giving the processing
 * order. Both accessors build a new collection on every read, so a caller that dequeues from or
 * edits one does not affect later callers. Prerequisites are matched by name, so each must equal
 * the Name of another concept.
 */
using System;
using System.Collections.Generic;

namespace PantheonApi.Common
{
    public static class SynchronizationConcepts
    {
        /// <summary>
        /// Member names double as concept names; ITEMS_KEY is an alias holding the same value as
        /// Items.
        /// </summary>
        public enum Concepts
        {
            Subjects,
            PaymentMethods,
            ItemTypes,
            ItemCategories,
            Taxes,
            MeasurementUnits,
            Items,
            ItemParts,
            Stock,
            Invoices,
            CashRegisters,
            ITEMS_KEY = Items
        }

        /// <summary>
        /// Kept private, so callers only see its values as the strings stored in
        /// SynchronizationConcept.Direction.
        /// </summary>
        private enum Direction
        {
            IN,
            OUT
        };

        /// <summary>
        /// Arguments are, in order: id, name, description, independence flag, prerequisite names,
        /// direction, id column, code column, time column and table name.
        /// </summary>
        public static readonly SynchronizationConcept Subjects = new SynchronizationConcept
            (0, Concepts.Subjects.ToString(), "Subjects", true, new string[] { }, Direction.IN.ToString(), "partner_id", "code", "system_version_uts", "tRA_SetSubj");

        public static readonly SynchronizationConcept PaymentMethods = new SynchronizationConcept
            (1, Concepts.PaymentMethods.ToString(), "Payment Methods", true, new string[] { }, Direction.IN.ToString(), "payment_type_id", "pantheon_code", "system_version_uts", "tRA_SetPayMet");

        public static readonly SynchronizationConcept ItemTypes = new SynchronizationConcept
            (2, Concepts.ItemTypes.ToString(), "Item types.", true, new string[] { }, Direction.IN.ToString(), "setItemType_id", "acSetOfItem", "system_version_uts", "tRA_SetItemType");

        public static readonly SynchronizationConcept ItemCategories = new SynchronizationConcept
            (3, Concepts.ItemCategories.ToString(), "Item categories.", true, new string[] { }, Direction.IN.ToString(), "product_category_id", "code", "system_version_uts", "tRA_SetItemCateg");

        /// <summary>
        /// Concepts built with N/A in the last four slots carry no real column or table names.
        /// </summary>
        public static readonly SynchronizationConcept Taxes = new SynchronizationConcept
            (4, Concepts.Taxes.ToString(), "Taxes.", true, new string[] { }, Direction.IN.ToString(), "N/A", "N/A", "N/A", "N/A");

        public static readonly SynchronizationConcept MeasurementUnits = new SynchronizationConcept
            (5, Concepts.MeasurementUnits.ToString(), "Measurement units.", true, new string[] { }, Direction.IN.ToString(), "measure_id", "pantheon_code", "system_version_uts", "tRA_SetUM");

        /// <summary>
        /// Not independent: it lists four concepts as prerequisites, and the order queue places all
        /// four before it.
        /// </summary>
        public static readonly SynchronizationConcept Items = new SynchronizationConcept
            (6, Concepts.Items.ToString(), "Items, Mesaurement Units, ...", false,
            new string[]
            {
                Concepts.ItemTypes.ToString(),
                Concepts.ItemCategories.ToString(),
                Concepts.Taxes.ToString(),
                Concepts.MeasurementUnits.ToString()
            }, Direction.IN.ToString(), "product_id", "code", "system_version_uts", "tRA_SetItem");

        /// <summary>
        /// Stock is declared before ItemParts but has the higher id, 8, so ids follow neither
        /// declaration order nor queue order and should not be used for sequencing.
        /// </summary>
        public static readonly SynchronizationConcept Stock = new SynchronizationConcept
            (8, Concepts.Stock.ToString(), "Stock", false, new string[] { Concepts.Items.ToString() }, Direction.IN.ToString(), "N/A", "N/A", "N/A", "N/A");

        public static readonly SynchronizationConcept ItemParts = new SynchronizationConcept
            (7, Concepts.ItemParts.ToString(), "Item parts", false, new string[] { Concepts.Items.ToString() }, Direction.IN.ToString(), "N/A", "N/A", "N/A", "N/A");

        /// <summary>
        /// Invoices and CashRegisters are the only concepts with direction OUT; CashRegisters
        /// depends on Invoices rather than on Items directly.
        /// </summary>
        public static readonly SynchronizationConcept Invoices = new SynchronizationConcept
            (9, Concepts.Invoices.ToString(), "Invoices", false, new string[] { Concepts.Items.ToString() }, Direction.OUT.ToString(), "N/A", "N/A", "N/A", "N/A");

        public static readonly SynchronizationConcept CashRegisters = new SynchronizationConcept
            (10, Concepts.CashRegisters.ToString(), "Cash registers", false, new string[] { Concepts.Invoices.ToString() }, Direction.OUT.ToString(), "N/A", "N/A", "N/A", "N/A");

        /// <summary>
        /// Enum.GetNames also returns the alias ITEMS_KEY, so this yields one more name than
        /// SyncConcepts has keys.
        /// </summary>
        public static IEnumerable<string> Names => Enum.GetNames(typeof(Concepts));

        /// <summary>
        /// A new concept needs an entry here and in SyncConceptOrderQueue; the collection
        /// initializer throws if two concepts share a Name.
        /// </summary>
        public static Dictionary<string, SynchronizationConcept> SyncConcepts
        {
            get
            {
                return new Dictionary<string, SynchronizationConcept>
                {
                    { Subjects.Name, Subjects },
                    { PaymentMethods.Name, PaymentMethods },
                    { ItemTypes.Name, ItemTypes },
                    { ItemCategories.Name, ItemCategories },
                    { Taxes.Name, Taxes },
                    { MeasurementUnits.Name, MeasurementUnits },
                    { Items.Name, Items },
                    { Stock.Name, Stock },
                    { ItemParts.Name, ItemParts },
                    { Invoices.Name, Invoices },
                    { CashRegisters.Name, CashRegisters },
                };
            }
        }

        /// <summary>
        /// Each concept comes after all of its prerequisites, for example Items after its four
        /// prerequisites and CashRegisters after Invoices.
        /// </summary>
        public static Queue<SynchronizationConcept> SyncConceptOrderQueue =>
            new Queue<SynchronizationConcept>(
                new SynchronizationConcept[]
                {
                    Subjects,
                    PaymentMethods,
                    ItemTypes,
                    ItemCategories,
                    Taxes,
                    MeasurementUnits,
                    Items,
                    Stock,
                    ItemParts,
                    Invoices,
                    CashRegisters
                }
            );
    }

    public class SynchronizationConcept
    {
        public readonly int Id;

        public readonly string Name;

        public readonly string Description;

        public readonly bool IsIndependent;

        public readonly string[] Prerequisites;

        public readonly string Direction;

        public readonly string IdColumnName;

        public readonly string CodeColumnName;

        public readonly string TimeColumnName;

        public readonly string TableName;

        /// <summary>
        /// Parses Name back into the enum on every read; Enum.Parse throws if Name is not a member
        /// name of Concepts.
        /// </summary>
        public SynchronizationConcepts.Concepts Concept => (SynchronizationConcepts.Concepts)Enum.Parse(typeof(SynchronizationConcepts.Concepts), Name);

        /// <summary>
        /// Stores every argument as given; the prerequisites array is kept by reference, not
        /// copied.
        /// </summary>
        public SynchronizationConcept(int id, string name, string description, bool isIndependent, string[] prerequisites, string direction,
            string idColumnName, string codeColumnName, string timeColumnName, string tableName)
        {
            Id = id;
            Name = name;
            Description = description;

            IsIndependent = isIndependent;
            Prerequisites = prerequisites;

            Direction = direction;

            IdColumnName = idColumnName;
            CodeColumnName = codeColumnName;
            TimeColumnName = timeColumnName;
            TableName = tableName;
        }
    }

}
