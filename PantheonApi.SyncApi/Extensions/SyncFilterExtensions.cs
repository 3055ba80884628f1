using System.Collections.Generic;
using System.Linq;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.SyncApi.ViewModels;

namespace PantheonApi.SyncApi.Extensions
{
    public static class SyncFilterExtensions
    {
        public static IEnumerable<ColumnValueViewModel> ToViewModels(this IEnumerable<tPA_SyncFilterColumnValue> items)
        {
            return items.Select(ToViewModel).ToList();
        }

        public static IEnumerable<ReferencedTableViewModel> ToViewModels(this IEnumerable<tPA_SyncFilterReferencedTable> items)
        {
            return items.Select(ToViewModel).ToList();
        }

        public static ColumnValueViewModel ToViewModel(this tPA_SyncFilterColumnValue item)
        {
            return new ColumnValueViewModel
            {
                anQId = item.anQId,
                acSourceTableName = item.acSourceTableName,
                acSourceColumnName = item.acSourceColumnName,
                acValue = item.acValue,
                acType = item.acType,
                acDocType = item.acDocType,
                anDeviceId = item.anDeviceId,
                acCriteria = item.acCriteria,
                abActive = item.abActive
            };
        }

        public static ReferencedTableViewModel ToViewModel(this tPA_SyncFilterReferencedTable item)
        {
            return new ReferencedTableViewModel
            {
                anQId = item.anQId,
                acSourceTableName = item.acSourceTableName,
                acSourceColumnName = item.acSourceColumnName,
                acReferencedTableName = item.acReferencedTableName,
                acReferencedColumnName = item.acReferencedColumnName,
                acReferencedDocTypeColumnName = item.acReferencedDocTypeColumnName,
                acCondition = item.acCondition,
                abActive = item.abActive
            };
        }

        // The view models are the db rows with the page's lists beside them.
        public static tPA_SyncFilterColumnValue ToDbModel(this ColumnValueViewModel model)
        {
            return model;
        }

        public static tPA_SyncFilterReferencedTable ToDbModel(this ReferencedTableViewModel model)
        {
            return model;
        }
    }
}
