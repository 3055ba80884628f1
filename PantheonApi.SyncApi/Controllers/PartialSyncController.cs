/*
 * Serves the admin pages that manage partial-sync filters per table, of two kinds: column-value
 * filters and referenced-table filters. Index lists the tables. Edit builds one table's page with
 * its existing filters and the dropdown lists. The EditColumnValue and EditReferencedTable actions
 * return modal partial views for a new or a stored entry. The Add actions insert an entry and
 * redirect back to Edit carrying a message, while the Delete actions answer with JSON. All data
 * goes through IPantheonPartialSyncRepository, which is either injected or created by the
 * parameterless constructor.
 */
using PantheonApi.Data.Repositories.PantheonRepositories;
using PantheonApi.SyncApi.Extensions;
using System;
using System.Web.Mvc;

namespace PantheonApi.SyncApi.Controllers
{
    /// <summary>
    /// Only users holding at least one of the two comma-separated roles reach these actions.
    /// </summary>
    [Authorize(Roles = "Telbevia, Administrator")]
    public class PartialSyncController : Controller
    {
        private readonly IPantheonPartialSyncRepository _pantheonPartialSyncRepository;

        public PartialSyncController(IPantheonPartialSyncRepository pantheonPartialSyncRepository)
        {
            _pantheonPartialSyncRepository = pantheonPartialSyncRepository;
        }

        /// <summary>
        /// Chains to the injecting constructor with a concrete repository, so the controller can
        /// also be built with no arguments.
        /// </summary>
        public PartialSyncController()
            : this(new PantheonPartialSyncRepository())
        { }

        public ActionResult Index()
        {
            var model = _pantheonPartialSyncRepository.GetAllTables();
            return View(model);
        }

        [HttpGet]
        public ActionResult Edit(string tableName, string message = "")
        {
            // The table name always goes into TempData. A message is stored only when non-empty,
            // so a plain visit to Edit leaves no message behind; the message normally arrives from
            // an Add redirect.
            TempData["Table-Name"] = tableName;
            if (!string.IsNullOrEmpty(message))
            {
                TempData["Table-Message"] = message;
            }
            // Loads the table's existing filters of both kinds, converted to view models by the
            // ToViewModels extensions, for display on the page.
            var columnValues = _pantheonPartialSyncRepository.GetColumnValues(tableName).ToViewModels();
            var referencedTable = _pantheonPartialSyncRepository.GetReferencedTable(tableName).ToViewModels();

            // A single dropdown fetch feeds both forms: the column-value form and the
            // referenced-table form share the same column list.
            var dropdownData = GetDropdownData(tableName);

            var model = new ViewModels.SyncTableFiltersViewModel
            {
                TableName = tableName,
                ColumnValueModel = new ViewModels.ColumnValueViewModel(),
                ReferenceTableModel = new ViewModels.ReferencedTableViewModel(),
                SyncFilterColumnValueData = columnValues,
                SyncFilterReferencedTableData = referencedTable
            };
            model.ColumnValueModel.SourceTableName = tableName;
            model.ColumnValueModel.ColumnNamesList = dropdownData.ColumnNamesList;
            model.ColumnValueModel.DocumentTypesList = dropdownData.DocTypesList;
            model.ColumnValueModel.DeviceIdsList = dropdownData.DeviceIdsList;
            model.ReferenceTableModel.SourceTableName = tableName;
            model.ReferenceTableModel.ColumnNamesList = dropdownData.ColumnNamesList;
            model.ReferenceTableModel.ReferencedTablesList = dropdownData.ReferenceTablesList;

            return View(model);
        }

        [HttpGet]
        public PartialViewResult EditColumnValue(int id, string tableName)
        {
            var model = new ViewModels.ColumnValueViewModel();
            model.SourceTableName = tableName;
            // An id of 0 means a new entry, so the model stays blank except for the table name.
            // Any other id replaces the model with the stored entry converted by ToViewModel, and
            // the tableName argument is not applied to that replacement.
            if (id != 0)
            {
                model = _pantheonPartialSyncRepository.GetSyncFilterColumnValueById(id).ToViewModel();
            }

            // Dropdowns are filled after the model is chosen, so a new entry and a loaded entry
            // both get current lists.
            var dropdownData = GetDropdownData(tableName);

            model.ColumnNamesList = dropdownData.ColumnNamesList;
            model.DocumentTypesList = dropdownData.DocTypesList;
            model.DeviceIdsList = dropdownData.DeviceIdsList;
            return PartialView("_AddColumnValueModal", model);
        }

        [HttpGet]
        public PartialViewResult EditReferencedTable(int id, string tableName)
        {
            var model = new ViewModels.ReferencedTableViewModel();
            model.SourceTableName = tableName;
            if (id != 0)
            {
                // Follows the same id rule as EditColumnValue: 0 keeps the blank model, and any
                // other id loads the stored referenced-table entry.
                model = _pantheonPartialSyncRepository.GetSyncFilterReferencedTableById(id).ToViewModel();
            }

            var dropdownData = GetDropdownData(tableName);

            model.ColumnNamesList = dropdownData.ColumnNamesList;
            model.ReferencedTablesList = dropdownData.ReferenceTablesList;

            return PartialView("_AddReferencedTableModal", model);
        }

        [HttpPost]
        public ActionResult AddSyncFilterColumnValue(ViewModels.ColumnValueViewModel data)
        {
            // Converts the posted form to a database model and inserts it. The redirect carries
            // the table name and message in the query string, and Edit then moves them into
            // TempData.
            _pantheonPartialSyncRepository.InsertSyncFilterColumnValue(data.ToDbModel());
            return RedirectToAction("Edit", new { tableName = data.SourceTableName, message = "Item has been added." });
        }

        [HttpPost]
        public ActionResult DeleteSyncFilterColumnValue(int id, string tableName)
        {
            try
            {
                // On success, returns JSON with a success flag, the table name and a message for
                // the page's script.
                _pantheonPartialSyncRepository.DeleteSyncFilterColumnValue(id);
                return Json(new { success = true, tableName = tableName, message = "Item has been deleted." });
            }
            catch (Exception)
            {
                return null;
            }
        }

        [HttpPost]
        public ActionResult AddSyncFilterReferencedTable(ViewModels.ReferencedTableViewModel data)
        {
            // Mirrors the column-value insert: the referenced-table form is converted, stored, and
            // the browser is redirected back to the table's Edit page.
            _pantheonPartialSyncRepository.InsertSyncFilterReferencedTable(data.ToDbModel());
            return RedirectToAction("Edit", new { tableName = data.SourceTableName, message = "Item has been added." });
        }

        [HttpPost]
        public ActionResult DeleteSyncFilterReferencedTable(int id, string tableName)
        {
            try
            {
                // Answers a successful delete with the same JSON shape as the column-value delete.
                _pantheonPartialSyncRepository.DeleteSyncFilterReferencedTable(id);
                return Json(new { success = true, tableName = tableName, message = "Item has been deleted." });
            }
            catch (Exception)
            {
                return null;
            }
        }

        [HttpGet]
        private ViewModels.DropdownDataViewModel GetDropdownData(string tableName)
        {
            // Makes four repository calls on every use. Only the column names depend on tableName;
            // document types, device ids and referenced tables are global lists.
            var columnNames = _pantheonPartialSyncRepository.GetColumnNamesList(tableName);
            var documentTypes = _pantheonPartialSyncRepository.GetDocumentTypesList();
            var deviceIds = _pantheonPartialSyncRepository.GetDeviceIdsList();
            var referencedTables = _pantheonPartialSyncRepository.GetReferencedTablesList();

            return new ViewModels.DropdownDataViewModel
            {
                ColumnNamesList = columnNames,
                DeviceIdsList = deviceIds,
                DocTypesList = documentTypes,
                ReferenceTablesList = referencedTables
            };
        }
    }
}
