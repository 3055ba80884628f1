    /*
     * Item-category transfer shapes: a base holding only the code, a full category that extends
     * it, and a batch that groups categories with deletions and code changes.
     */
    using System;
    using System.Collections.Generic;

    namespace PantheonApi.Contracts.DataContracts.RC
    {
        public class tRA_SetItemCateg_Base_DestinationContract
        {
            public string code { get; set; }
        }
        public class tRA_SetItemCateg_DestinationContract: tRA_SetItemCateg_Base_DestinationContract
        {
            public string acName { get; set; }
            public DateTime? system_version_uts { get; set; }
            public int anQId { get; set; }
            public int RcId { get; set; }
            public int PantheonId { get; set; }
        }
        public class tRA_CategoriesWithDeletes_DestinationContract
        {
            public IEnumerable<tRA_SetItemCateg_DestinationContract> Categories { get; set; }
            /// <summary>
            /// Deleted entries use the base type, so they carry nothing but the code.
            /// </summary>
            public IEnumerable<tRA_SetItemCateg_Base_DestinationContract> DeletedCategoryCodes { get; set; }
            public IEnumerable<CodeChanges> ChangedCategoryCodes { get; set; }
        }
    }
