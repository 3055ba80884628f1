/*
 * Public entry points for reading and writing subjects in a Pantheon database whose connection
 * string arrives encrypted. Every public method decrypts it and builds its repositories on each
 * call, so calls share no state. Subject read methods turn repository rows into destination
 * contracts and pass a null repository result through as null. GetSubjectPrimaryKeyChanges reports
 * key renames and deletions for tHE_SetSubj, dropping renames of subjects that were deleted.
 * TransferSubjectsAsync validates and normalises incoming subjects, maps them to database rows,
 * sends inserts and updates to the repository in one call, and gathers validation failures and the
 * outcome in one response.
 */
using PantheonApi.Contracts;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Contracts.DataContracts.RC;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Data.Repositories.PantheonRepositories;
using PantheonApi.Managers.Transformators;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace PantheonApi.Managers.Pantheon
{
    public class SubjectManager
    {
        public async Task<tRA_SubjectsWithDeletes_DestinationContract> GetSubjectsAsync(
            string encryptedConnectionString,
            DateTime? from,
            DateTime? to,
            int? skip, int? take)
        {
            var connectionString = Encryption.PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);
            var repo = new PantheonSubjectRepository(connectionString);
            var changeTrackingRepository = new PantheonChangeTrackingRepository(new Common.AppConfig() { ConnectionString = connectionString });

            // A null from the repository gives null here, not a contract with an empty subject
            // list.
            var rezultat = await repo.GetSubjectsAsync(from, to, skip, take, true);
            if (rezultat == null)
                return null;

            return new tRA_SubjectsWithDeletes_DestinationContract
            {
                Subjects = rezultat.TransformToRaContracts()
            };
        }
        public async Task<PrimaryKeyStringChangesData> GetSubjectPrimaryKeyChanges(string encryptedConnectionString, DateTime from, DateTime to)
        {
            var connectionString = Encryption.PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);
            var changeTrackingRepository = new PantheonChangeTrackingRepository(new Common.AppConfig() { ConnectionString = connectionString });
            string tableName = "tHE_SetSubj";

            // Turned into a list so that matched entries can be removed below; the deletes are
            // enumerated again in the loop and in the result.
            List<tPA_PrimaryKeyStringChanges_Db> dbSubjectChanges = (await changeTrackingRepository.GetPrimaryKeyStringChangesAsync(tableName, from, to)).ToList();
            IEnumerable<tPA_PrimaryKeyStringDeletes_Db> dbDeletes = await changeTrackingRepository.GetPrimaryKeyStringDeletesAsync(tableName, from, to);

            // Matches are gathered first and removed afterwards, because removing from a list
            // while a foreach walks it throws InvalidOperationException.
            List<tPA_PrimaryKeyStringChanges_Db> changeMatchToRemove = new List<tPA_PrimaryKeyStringChanges_Db>();
            //Remove old subject changes if subject was deleted
            foreach (tPA_PrimaryKeyStringDeletes_Db dbDelete in dbDeletes)
            {
                foreach (tPA_PrimaryKeyStringChanges_Db dbSubjectChange in dbSubjectChanges)
                {
                    // The comparison uses anQId only: a rename with anQId 7 is dropped whenever
                    // any delete in the window has anQId 7.
                    if (dbSubjectChange.anQId == dbDelete.anQId)
                    {
                        changeMatchToRemove.Add(dbSubjectChange);
                    }
                }
            }

            foreach (tPA_PrimaryKeyStringChanges_Db itemToRemove in changeMatchToRemove)
            {
                dbSubjectChanges.Remove(itemToRemove);
            }

            // ChangedKeys and DeletedAnQIds are deferred queries that run, trimming the keys, only
            // when the caller enumerates them; DeletedStringPrimaryKeys is materialised at once.
            return new PrimaryKeyStringChangesData
            {
                ChangedKeys = dbSubjectChanges.Select(dbChange =>
                {
                    return new CodeChanges
                    {
                        NewKey = dbChange.NewKey.Trim(),
                        OldKey = dbChange.OldKey.Trim(),
                        anQId = dbChange.anQId
                    };
                }),
                DeletedAnQIds = dbDeletes.Select(dbChange =>
                {
                    return dbChange.anQId;
                }),
                DeletedStringPrimaryKeys = dbDeletes.Select(dbDelete =>
                {
                    return dbDelete.PrimaryKey;
                }).ToList()
            };
        }
        /// <summary>
        /// Follows the same decrypt-and-transform steps as GetSubjectsAsync, but selects subjects
        /// by id instead of by time window.
        /// </summary>
        public async Task<IEnumerable<tRA_SetSubj_DestinationContract>> GetSubjectsByIdsAsync(string encryptedConnectionString, IEnumerable<int> ids)
        {
            var connectionString = Encryption.PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);
            var repo = new PantheonSubjectRepository(connectionString);

            var rezultat = await repo.GetSubjectsByIdsAsync(ids);
            if (rezultat == null)
                return null;

            return rezultat.TransformToRaContracts();
        }
        /// <summary>
        /// Returns the repository result unchanged, with no null check and no transformation.
        /// </summary>
        public async Task<IEnumerable<RowIdCodeData>> GetSubjectsIdCodeDataByCodesAsync(string encryptedConnectionString, IEnumerable<string> codes)
        {
            var connectionString = Encryption.PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);
            var repo = new PantheonSubjectRepository(connectionString);

            return await repo.GetSubjectIdCodeMapByCodesAsync(codes);
        }
        /// <summary>
        /// Looks subjects up by code and transforms them the same way as GetSubjectsByIdsAsync.
        /// </summary>
        public async Task<IEnumerable<tRA_SetSubj_DestinationContract>> GetSubjectsByCodesAsync(string encryptedConnectionString, IEnumerable<string> codes)
        {
            var connectionString = Encryption.PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);
            var repo = new PantheonSubjectRepository(connectionString);

            var rezultat = await repo.GetSubjectsByCodesAsync(codes);
            if (rezultat == null)
                return null;

            return rezultat.TransformToRaContracts();
        }
        /// <summary>
        /// Keeps only digits and '#', dropping letters, spaces and dashes: "10 000" becomes "10000"
        /// and "HR-21000" becomes "21000".
        /// </summary>
        private String GetNumbers(string input)
        {
            return new string(input.Where(c => char.IsDigit(c) || c == '#').ToArray());
        }
        /// <summary>
        /// dataLink carries the encrypted connection string. Insert candidates are validated before
        /// normalisation and update candidates after it. Failures are recorded under the subject's
        /// ReferredId, and that subject is left out of the write.
        /// </summary>
        public async Task<DataTransferResponse> TransferSubjectsAsync(string dataLink, IEnumerable<tHE_SetSubj_DestinationContract> subjectsToInsert, IEnumerable<tHE_SetSubj_DestinationContract> subjectsToUpdate)
        {
            var connectionString = Encryption.PantheonEncryptor.GenerateEncryptor().Decrypt(dataLink);
            var subjectRepository = new PantheonSubjectRepository(connectionString);
            var cr = new PantheonCountryRepository(connectionString);

            DataTransferResponse dataTransferResponse = new DataTransferResponse();

            List<tHE_SetSubj_Db> pantheonSubjectsToInsert = new List<tHE_SetSubj_Db>();

            List<tHE_SetSubj_Db> pantheonSubjectsToUpdate = new List<tHE_SetSubj_Db>();
            // Countries are loaded once and reused for every subject in both loops.
            var countries = await cr.GetCountryAsync();
            foreach (var subject in subjectsToInsert)
            {
                var validationResult = tHE_SetSubj_DestinationContract_Validator.Validate(subject);
                if (validationResult.HasErrors)
                {
                    dataTransferResponse.AddValidationResponse(subject.ReferredId, validationResult);
                }
                else
                {
                    // Rewrites the caller's contract in place: zip "10 000" with countryISOCode
                    // "HR" becomes "HR-10000". A null, empty or blank zip becomes an empty string.
                    if (!String.IsNullOrWhiteSpace(subject.zip_code))
                    {
                        var suffix = GetNumbers(subject.zip_code);
                        subject.zip_code = subject.countryISOCode + '-' + suffix;
                    }
                    else
                    {
                        subject.zip_code = "";
                    }
                    // Picks the country whose trimmed ISO code equals the subject's code exactly.
                    // If none matches, it falls back to the first country whose name trims to
                    // empty, and First throws InvalidOperationException when there is none.
                    var newcountry = countries.Where(c => c.acISOCode != null && c.acISOCode.Trim() == subject.countryISOCode).Select(c => c.acCountry).FirstOrDefault();
                    if (newcountry == null)
                    {
                        newcountry = countries.Where(c => c.acCountry.Trim() == "").Select(c => c.acCountry).First();
                    }
                        // Flags become "T" only for exactly "Y", so null, "N" or "y" all become
                        // "F". acCode takes the oib, acSubject the code and acName2 the name;
                        // inserts carry no anQId.
                        pantheonSubjectsToInsert.Add(new tHE_SetSubj_Db()
                    {
                        adTimeChg = subject.system_version_uts,
                        acActive = subject.is_active == "Y" ? "T" : "F",
                        acAddress = subject.street,
                        acBuyer = subject.acBuyer == "Y" ? "T" : "F",
                        acCode = subject.oib,
                        acDept = subject.acDept == "Y" ? "T" : "F",
                        acName2 = subject.acName,
                        acSubject = subject.code,
                        acSupplier = subject.acSupplier == "Y" ? "T" : "F",
                        acWarehouse = subject.acWarehouse == "Y" ? "T" : "F",                                                                        
                        acVatCodePrefix = subject.code_prefix,
                        acTownName = subject.town,
                        acPost = subject.zip_code,
                        acCountry = newcountry
                    });
                }
            }
            // Uses the same zip and country normalisation as inserts, but runs it before
            // validation. The validator therefore sees the rewritten zip, and the caller's object
            // is changed even when validation fails.
            foreach (var subject in subjectsToUpdate)
            {
                if (!String.IsNullOrWhiteSpace(subject.zip_code))
                {
                    var suffix = GetNumbers(subject.zip_code);
                    subject.zip_code = subject.countryISOCode + '-' + suffix;
                }
                else
                {
                    subject.zip_code = "";
                }
                var newcountry = countries.Where(c => c.acISOCode != null && c.acISOCode.Trim() == subject.countryISOCode).Select(c => c.acCountry).FirstOrDefault();
                if (newcountry == null)
                {
                    newcountry = countries.Where(c => c.acCountry.Trim() == "").Select(c => c.acCountry).First();
                }
                var validationResult = tHE_SetSubj_DestinationContract_Validator.Validate(subject);
                if (validationResult.HasErrors)
                {
                    dataTransferResponse.AddValidationResponse(subject.ReferredId, validationResult);
                }
                else
                {
                    // Carries PantheonId in anQId, the one field that insert rows leave unset.
                    pantheonSubjectsToUpdate.Add(new tHE_SetSubj_Db()
                    {
                        adTimeChg = subject.system_version_uts,
                        acActive = subject.is_active == "Y" ? "T" : "F",
                        acAddress = subject.street,
                        acBuyer = subject.acBuyer == "Y" ? "T" : "F",
                        acCode = subject.oib,
                        acDept = subject.acDept == "Y" ? "T" : "F",
                        acName2 = subject.acName,
                        acSubject = subject.code,
                        acSupplier = subject.acSupplier == "Y" ? "T" : "F",
                        acWarehouse = subject.acWarehouse == "Y" ? "T" : "F",
                        anQId = subject.PantheonId,
                        acVatCodePrefix = subject.code_prefix,
                        acTownName = subject.town,
                        acPost = subject.zip_code,
                        acCountry = newcountry
                    });
                }
            }

            // Called once with both lists, even when validation has left them empty.
            var rezults = await subjectRepository.ProcessSubjectsAsync(pantheonSubjectsToInsert, pantheonSubjectsToUpdate);

            // A null result adds one error under id 0; validation responses gathered above are
            // kept either way.
            if (rezults == null)
            {
                dataTransferResponse.AddErrorMessage(0, $"FATAL ERROR WHILE PROCESSING SUBJECTS!");
            }
            else
            {
                dataTransferResponse.InsertedRowIdCodes = rezults;
            }

            // The response holds the validation failures, any fatal error and, when the repository
            // returned a result, that result in InsertedRowIdCodes.
            return dataTransferResponse;
        }
    }
}
