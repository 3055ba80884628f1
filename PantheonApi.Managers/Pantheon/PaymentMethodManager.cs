/*
 * Serves payment method data from a Pantheon database whose connection string arrives encrypted,
 * and writes incoming payment methods back to it. Each public method decrypts the string, opens
 * its own repositories and keeps no state between calls. Reads map database rows to destination
 * contracts through the Transform extensions. Change queries on the payment method table report
 * renamed keys and deletions separately, with deleted rows left out of the changes. The transfer
 * method validates each item, sorts it into inserts or updates, and hands both lists to one
 * repository call.
 */
using PantheonApi.Common;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.RC;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Data.Repositories.PantheonRepositories;
using PantheonApi.Managers.Transformators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PantheonApi.Managers.Pantheon
{
    /// <summary>
    /// contoller for big operations, including validation and transformations.
    /// </summary>
    public class PaymentMethodManager
    {
        #region GetPaymentMethods
        /// <summary>
        /// Reads a time-bounded, paged set of payment method rows and wraps the transformed list in
        /// a contract under PaymentMethods; a null result from the repository is passed on as null
        /// rather than an empty contract.
        /// </summary>
        public async Task<tRA_PaymentMethodsWithDeletes_DestinationContract> GetPaymentMethodsAsync(
            string encryptedConnectionString,
            DateTime? from,
            DateTime? to,
            int? skip,
            int? take)
        {
            var connectionString = Encryption.PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);
            var paymentMethodRepository = new PantheonPaymentMethodRepository(connectionString);

            var changeTrackingRepository =
                new PantheonChangeTrackingRepository(new AppConfig { ConnectionString = connectionString });

            var dbPaymentMethods = await paymentMethodRepository.GetPaymentMethodsAsync(from, to, skip, take, true);
            if (dbPaymentMethods == null)
            {
                return null;
            }
            var paymentMethods = dbPaymentMethods.Transform();


            var paymentMethodsToReturn = new tRA_PaymentMethodsWithDeletes_DestinationContract
            {
                PaymentMethods = paymentMethods
            };

            return paymentMethodsToReturn;
        }
        #endregion

        #region GetPaymentMethodPrimaryKeyChanges
        /// <summary>
        /// Reports key changes and deletions on the payment method table between from and to,
        /// reading both from change tracking.
        /// </summary>
        public async Task<PrimaryKeyStringChangesData> GetPaymentMethodPrimaryKeyChanges(
            string encryptedConnectionString,
            DateTime from,
            DateTime to)
        {
            var connectionString = Encryption.PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);


            var changeTrackingRepository =
                new PantheonChangeTrackingRepository(new AppConfig { ConnectionString = connectionString });
            var tableName = "tHE_SetPayMet";

            // Materialized with ToList so that rows can be removed from it below.
            var dbPaymentMethodChanges = (await changeTrackingRepository.GetPrimaryKeyStringChangesAsync(tableName, from, to)).ToList();
            var dbPaymentMethodDeletes = await changeTrackingRepository.GetPrimaryKeyStringDeletesAsync(tableName, from, to);

            // clever filter
            var toCutOut = new List<tPA_PrimaryKeyStringChanges_Db>();
            // Any change whose anQId also appears among the deletes is dropped, so a deleted row
            // is reported only in DeletedAnQIds. Example: changes for anQId 5 and 7 and a delete
            // for 7 leave only the change for 5 in ChangedKeys.
            foreach (var dbPaymentMethodDelete in dbPaymentMethodDeletes)
            {
                foreach (var dbPaymentMethodChange in dbPaymentMethodChanges)
                {
                    if (dbPaymentMethodChange.anQId == dbPaymentMethodDelete.anQId)
                    {
                        toCutOut.Add(dbPaymentMethodChange);
                    }
                }
            }
            // Removal happens in a second pass because removing from dbPaymentMethodChanges while
            // the nested loop enumerates it would throw InvalidOperationException.
            foreach (var changeToRemove in toCutOut)
            {
                dbPaymentMethodChanges.Remove(changeToRemove);
            }

            // Keys are trimmed of padding before they are returned. Both Select projections are
            // deferred and run when the caller enumerates them.
            var paymentMethodChangesToReturn = new PrimaryKeyStringChangesData
            {
                ChangedKeys = dbPaymentMethodChanges.Select(dbChange => new CodeChanges
                {
                    NewKey = dbChange.NewKey.Trim(),
                    OldKey = dbChange.OldKey.Trim(),
                    anQId = dbChange.anQId
                }),
                DeletedAnQIds = dbPaymentMethodDeletes.Select(dbDelete => dbDelete.anQId)
            };

            return paymentMethodChangesToReturn;
        }
        #endregion

        /// <summary>
        /// Looks up payment methods by row id and maps them to contracts; null from the repository
        /// is returned as null.
        /// </summary>
        public async Task<IEnumerable<tRA_SetPayMet_DestinationContract>> GetPaymentMethodsByIdsAsync(string encryptedConnectionString, IEnumerable<int> ids)
        {
            var connectionString = Encryption.PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);
            var paymentMethodRepository = new PantheonPaymentMethodRepository(connectionString);

            var dbPaymentMethods = await paymentMethodRepository.GetPaymentMethodsByIdsAsync(ids);
            if (dbPaymentMethods == null)
            {
                return null;
            }

            var rcPaymentMethods = dbPaymentMethods.Transform();
            return rcPaymentMethods;
        }

        /// <summary>
        /// Returns the repository's id and code pairs for the given codes unchanged, with no null
        /// check or transformation.
        /// </summary>
        public async Task<IEnumerable<RowIdCodeData>> GetPaymentMethodsIdCodeDataByCodesAsync(
            string encryptedConnectionString,
            IEnumerable<string> codes)
        {
            var connectionString = Encryption.PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);
            var paymentMethodRepository = new PantheonPaymentMethodRepository(connectionString);

            return await paymentMethodRepository.GetPaymentMethodsIdCodeMapByCodesAsync(codes);
        }

        /// <summary>
        /// Same as the id lookup but matched by code; null from the repository is returned as null.
        /// </summary>
        public async Task<IEnumerable<tRA_SetPayMet_DestinationContract>> GetPaymentMethodsByCodesAsync(string encryptedConnectionString, IEnumerable<string> codes)
        {
            var connectionString = Encryption.PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);
            var paymentMethodRepository = new PantheonPaymentMethodRepository(connectionString);

            var dbPaymentMethods = await paymentMethodRepository.GetPaymentMethodsByCodesAsync(codes);
            if (dbPaymentMethods == null)
            {
                return null;
            }

            var rcPaymentMethods = dbPaymentMethods.Transform();
            return rcPaymentMethods;
        }

        #region TransferPaymentMethodsAsync
        /// <summary>
        /// The dataLink is the encrypted connection string. Validation errors are collected per
        /// item under its ReferredId and do not stop the other items from being written.
        /// </summary>
        public async Task<DataTransferResponse> TransferPaymentMethodsAsync(
            string dataLink,
            IEnumerable<tHE_SetPayMet_DestinationContract> paymentMethodsToInsert,
            IEnumerable<tHE_SetPayMet_DestinationContract> paymentMethodsToUpdate)
        {
            var connectionString = Encryption.PantheonEncryptor.GenerateEncryptor().Decrypt(dataLink);
            var paymentMethodRepository = new PantheonPaymentMethodRepository(connectionString);

            //vars
            var paymentMethodsDataTransferResponse = new DataTransferResponse();
            var pantheonPaymentMethodsToInsert = new List<tHE_SetPayMet_Db>();
            var pantheonPaymentMethodsToUpdate = new List<tHE_SetPayMet_Db>();
            // The codes of both lists are fetched together so that one query finds every existing
            // row.
            var codesToFetch = paymentMethodsToInsert.Select(tti => tti.code).ToList();
            codesToFetch.AddRange(paymentMethodsToUpdate.Select(ttu => ttu.code));
            var dbFoundPaymentMethods = await paymentMethodRepository.GetPaymentMethodsByCodesAsync(codesToFetch);
            // If the lookup fails, nothing is written and only an error with id 0 is returned.
            if (dbFoundPaymentMethods == null)
            {
                paymentMethodsDataTransferResponse.AddErrorMessage(0, "FATAL ERROR WHILE FETCHING PAYMENT METHODS!");
                return paymentMethodsDataTransferResponse;
            }
            // Keyed by the trimmed stored code, so a stored "CASH  " is found by an incoming
            // "CASH". The incoming code is used untrimmed, so it must match exactly. Two stored
            // codes that trim to the same value make ToDictionary throw.
            var foundPaymentMethods = dbFoundPaymentMethods
                .ToDictionary(et => et.acPayMethod.Trim(), et => et);

            #region inserts
            // Items sent for insert are upserted: a code that already exists becomes an update
            // carrying the stored anQId.
            foreach (var paymentMethod in paymentMethodsToInsert)
            {
                // validation
                var insertValRes = tHE_SetPayMet_DestinationContract_Validator.Validate(paymentMethod);
                if (insertValRes.HasErrors)
                {
                    paymentMethodsDataTransferResponse.AddValidationResponse(paymentMethod.ReferredId, insertValRes);
                    continue;
                }

                // transformation
                var pantheonToInsert = new tHE_SetPayMet_Db
                {
                    acName = paymentMethod.name,
                    adTimeChg = paymentMethod.system_version_uts,
                    acFiscalGroup = paymentMethod.payment_method
                };
                pantheonToInsert.acPayMethod = paymentMethod.code;

                //creating or updateing
                if (foundPaymentMethods.ContainsKey(paymentMethod.code))
                {
                    // The found row's anQId lets the repository update that existing row instead
                    // of adding a duplicate.
                    pantheonToInsert.anQId = foundPaymentMethods[paymentMethod.code].anQId;
                    pantheonPaymentMethodsToUpdate.Add(pantheonToInsert);
                }
                else
                {
                    pantheonPaymentMethodsToInsert.Add(pantheonToInsert);
                }

            }
            #endregion
            #region updates
            // Unlike inserts, updates are not checked against the fetched rows; the
            // caller-supplied PantheonId is used directly as anQId.
            foreach (var paymentMethod in paymentMethodsToUpdate)
            {
                // validation
                var updateValRes = tHE_SetPayMet_DestinationContract_Validator.Validate(paymentMethod);
                if (updateValRes.HasErrors)
                {
                    paymentMethodsDataTransferResponse.AddValidationResponse(paymentMethod.ReferredId, updateValRes);
                    continue;
                }

                // transformation
                var pantheonToUpdate = new tHE_SetPayMet_Db
                {
                    acName = paymentMethod.name,
                    adTimeChg = paymentMethod.system_version_uts,
                    acFiscalGroup = paymentMethod.payment_method
                };
                pantheonToUpdate.acPayMethod = paymentMethod.code;
                pantheonToUpdate.anQId = paymentMethod.PantheonId;

                pantheonPaymentMethodsToUpdate.Add(pantheonToUpdate);

            }
            #endregion

            #region actual work done and answer
            // Both lists go to the repository in one call; a null result is reported as an error
            // with id 0, otherwise its row id and code pairs are returned as InsertedRowIdCodes.
            var result = await paymentMethodRepository.ProcessPaymentMethodsAsync(pantheonPaymentMethodsToInsert, pantheonPaymentMethodsToUpdate);
            if (result == null)
            {
                paymentMethodsDataTransferResponse.AddErrorMessage(0, "FATAL ERROR WHILE PROCESSING PAYMENT METHODS!");
            }
            else
            {
                paymentMethodsDataTransferResponse.InsertedRowIdCodes = result;
            }

            return paymentMethodsDataTransferResponse;
            #endregion
        }
        #endregion

    }
}
