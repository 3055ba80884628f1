/*
 * Translates subject contracts into tRA_SetSubj rows for insert, update or delete through
 * RcSubjectRepository, and reads subjects back for one local site. Before insert or update, each
 * subject's ISO country code is resolved against the countries list passed in by the caller. Blank
 * text fields become null, and long fields are cut to fixed lengths. The read methods strip
 * trailing spaces from code in place on the returned rows. Every method builds its own repository
 * from the connection string, so calls share no state.
 */
using PantheonApi.Common;
using PantheonApi.Contracts.DataContracts.RC;
using PantheonApi.Data.DbModels.RC;
using PantheonApi.Data.Repositories.RcRepositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PantheonApi.Managers.RC
{
    public class RcSubjectManager
    {
        /// <summary>
        /// Returns subjects matching the given codes; each code is then right-trimmed in place,
        /// e.g. "K001   " becomes "K001".
        /// </summary>
        public async Task<IEnumerable<tRA_SetSubj>> GetSubjectsByCodeAsync(string plainTextConnectionString, int localSiteId, IEnumerable<string> codes)
        {
            IEnumerable<tRA_SetSubj> unformattedSubjects = await new RcSubjectRepository(plainTextConnectionString).GetSubjectsByCodeAsync(localSiteId, codes);
            foreach (tRA_SetSubj unformattedSubject in unformattedSubjects)
            {
                unformattedSubject.code = unformattedSubject.code.TrimEnd();
            }

            return unformattedSubjects;
        }

        /// <summary>
        /// Applies the same code trimming as the code lookup, here for a lookup by ids.
        /// </summary>
        public async Task<IEnumerable<tRA_SetSubj>> GetSubjectsByIdsAsync(string plainTextConnectionString, int localSiteId, IEnumerable<int> ids)
        {
            IEnumerable<tRA_SetSubj> unformattedSubjects = await new RcSubjectRepository(plainTextConnectionString).GetSubjectsByIdsAsync(localSiteId, ids);
            foreach (tRA_SetSubj unformattedSubject in unformattedSubjects)
            {
                unformattedSubject.code = unformattedSubject.code.TrimEnd();
            }

            return unformattedSubjects;
        }

        /// <summary>
        /// The optional date window and skip/take are passed straight to the repository, and the
        /// returned rows get the same code trimming.
        /// </summary>
        public async Task<IEnumerable<tRA_SetSubj>> GetSubjectsAsync(string plainTextConnectionString, int localSiteId, DateTime? from = null, DateTime? to = null, int? skip = null, int? take = null)
        {
            IEnumerable<tRA_SetSubj> unformattedSubjects = await new RcSubjectRepository(plainTextConnectionString).GetSubjectsAsync(localSiteId, from, to, skip, take);
            foreach (tRA_SetSubj unformattedSubject in unformattedSubjects)
            {
                unformattedSubject.code = unformattedSubject.code.TrimEnd();
            }

            return unformattedSubjects;
        }

        /// <summary>
        /// Builds one partial row per contract and sends all of them in a single UpdateSubjects
        /// call. partner_id comes from RcId and names the existing row. Only the fields set here
        /// are carried; site_id and partner_uid are not set.
        /// </summary>
        public Task<int> UpdateSubjectsAsync(string plainTextConnectionString, int localSiteId, DateTime currentTime, IEnumerable<tRA_SetSubj_DestinationContract> subjects, IEnumerable<tRA_SetCountry> countries)
        {
            RcSubjectRepository rcSubjectRepository = new RcSubjectRepository(plainTextConnectionString);

            List<tRA_SetSubj> rcSubjectsToUpdate = new List<tRA_SetSubj>();

            // The enumerator is wrapped in using so it is disposed even if mapping throws partway
            // through.
            using (IEnumerator<tRA_SetSubj_DestinationContract> enumerator = subjects.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    tRA_SetSubj_DestinationContract subjectOfParticularIndex = enumerator.Current;

                    // Finds the country whose acCountryCode equals the subject's ISO code. With no
                    // match, FirstOrDefault yields 0, and that 0 is stored as anCountryId. If
                    // several countries share a code, the first in the list wins.
                    int countryId = countries.Where(c => c.acCountryCode == subjectOfParticularIndex.countryISOCode).Select(c => c.anCountryId).FirstOrDefault();

                    // An oib, name, street, town or zip_code that is null, empty or whitespace
                    // becomes null instead of being sent as a blank.
                    tRA_SetSubj rcSubjToUpdate =
                        new tRA_SetSubj()
                        {
                            oib = string.IsNullOrWhiteSpace(subjectOfParticularIndex.oib) ? null : subjectOfParticularIndex.oib,
                            name = string.IsNullOrWhiteSpace(subjectOfParticularIndex.acName) ? null : subjectOfParticularIndex.acName,
                            street = string.IsNullOrWhiteSpace(subjectOfParticularIndex.street) ? null : subjectOfParticularIndex.street,
                            is_vat = subjectOfParticularIndex.is_vat,
                            version_uts = DateTime.Now,
                            system_version_uts = subjectOfParticularIndex.system_version_uts ?? currentTime,
                            code = subjectOfParticularIndex.code,
                            is_active = subjectOfParticularIndex.is_active,
                            acBuyer = subjectOfParticularIndex.acBuyer,
                            acSupplier = subjectOfParticularIndex.acSupplier,
                            acWarehouse = subjectOfParticularIndex.acWarehouse,
                            acDept = subjectOfParticularIndex.acDept,
                            town = string.IsNullOrWhiteSpace(subjectOfParticularIndex.town) ? null : subjectOfParticularIndex.town,
                            zip_code = string.IsNullOrWhiteSpace(subjectOfParticularIndex.zip_code) ? null : subjectOfParticularIndex.zip_code,
                            partner_id = subjectOfParticularIndex.RcId,
                            anCountryId = countryId
                        };

                    // Length caps are oib 20, name and street 200, and code 30 characters. Longer
                    // values are cut, not rejected; e.g. a 35-character code keeps its first 30.
                    // The null checks are needed because blank values were turned into null above.
                    // town and zip_code are not capped.
                    if (rcSubjToUpdate.oib != null && rcSubjToUpdate.oib.Length > 20) rcSubjToUpdate.oib = rcSubjToUpdate.oib.Substring(0, 20);
                    if (rcSubjToUpdate.name != null && rcSubjToUpdate.name.Length > 200) rcSubjToUpdate.name = rcSubjToUpdate.name.Substring(0, 200);
                    if (rcSubjToUpdate.street != null && rcSubjToUpdate.street.Length > 200) rcSubjToUpdate.street = rcSubjToUpdate.street.Substring(0, 200);
                    if (rcSubjToUpdate.code != null && rcSubjToUpdate.code.Length > 30) rcSubjToUpdate.code = rcSubjToUpdate.code.Substring(0, 30);

                    rcSubjectsToUpdate.Add(rcSubjToUpdate);
                }
            }

            return rcSubjectRepository.UpdateSubjects(rcSubjectsToUpdate);
        }

        /// <summary>
        /// Works like the update mapping but creates full new rows. Each row gets a fresh
        /// partner_uid from DataUtils.GetNewUid, the local site_id and the contract's PantheonId.
        /// first_name, last_name, street_num, region, margin and email are null.
        /// </summary>
        public Task<int> InsertSubjectsAsync(string plainTextConnectionString, int localSiteId, DateTime currentTime, IEnumerable<tRA_SetSubj_DestinationContract> subjects, IEnumerable<tRA_SetCountry> countries)
        {
            RcSubjectRepository rcSubjectRepository = new RcSubjectRepository(plainTextConnectionString);

            List<tRA_SetSubj> rcSubjectsToInsert = new List<tRA_SetSubj>();

            using (IEnumerator<tRA_SetSubj_DestinationContract> enumerator = subjects.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    tRA_SetSubj_DestinationContract subjectOfParticularIndex = enumerator.Current;

                    // Uses the same country resolution as the update path, so an unmatched ISO
                    // code gives anCountryId 0.
                    int countryId = countries.Where(c => c.acCountryCode == subjectOfParticularIndex.countryISOCode).Select(c => c.anCountryId).FirstOrDefault();

                    tRA_SetSubj rcSubjToInsert =
                        new tRA_SetSubj()
                        {
                            partner_uid = DataUtils.GetNewUid(localSiteId),
                            site_id = localSiteId,
                            oib = string.IsNullOrWhiteSpace(subjectOfParticularIndex.oib) ? null : subjectOfParticularIndex.oib,
                            name = string.IsNullOrWhiteSpace(subjectOfParticularIndex.acName) ? null : subjectOfParticularIndex.acName,
                            first_name = null,
                            last_name = null,
                            street = string.IsNullOrWhiteSpace(subjectOfParticularIndex.street) ? null : subjectOfParticularIndex.street,
                            street_num = null,
                            zip_code = string.IsNullOrWhiteSpace(subjectOfParticularIndex.zip_code) ? null : subjectOfParticularIndex.zip_code,
                            town = string.IsNullOrWhiteSpace(subjectOfParticularIndex.town) ? null : subjectOfParticularIndex.town,
                            region = null,
                            is_vat = subjectOfParticularIndex.is_vat,
                            margin = null,
                            version_uts = DateTime.Now,
                            system_version_uts = subjectOfParticularIndex.system_version_uts ?? currentTime,
                            code = subjectOfParticularIndex.code,
                            is_active = subjectOfParticularIndex.is_active,
                            acBuyer = subjectOfParticularIndex.acBuyer,
                            acSupplier = subjectOfParticularIndex.acSupplier,
                            acWarehouse = subjectOfParticularIndex.acWarehouse,
                            acDept = subjectOfParticularIndex.acDept,
                            email = null,
                            PantheonId = subjectOfParticularIndex.PantheonId,
                            anCountryId = countryId
                        };

                    // Applies the same truncation rules as the update path, after blank values
                    // have been nulled.
                    if (rcSubjToInsert.oib != null && rcSubjToInsert.oib.Length > 20) rcSubjToInsert.oib = rcSubjToInsert.oib.Substring(0, 20);
                    if (rcSubjToInsert.name != null && rcSubjToInsert.name.Length > 200) rcSubjToInsert.name = rcSubjToInsert.name.Substring(0, 200);
                    if (rcSubjToInsert.street != null && rcSubjToInsert.street.Length > 200) rcSubjToInsert.street = rcSubjToInsert.street.Substring(0, 200);
                    if (rcSubjToInsert.code != null && rcSubjToInsert.code.Length > 30) rcSubjToInsert.code = rcSubjToInsert.code.Substring(0, 30);

                    rcSubjectsToInsert.Add(rcSubjToInsert);
                }
            }

            // All rows go in one repository call, and the returned count is whatever
            // InsertSubjects reports.
            return rcSubjectRepository.InsertSubjects(rcSubjectsToInsert);
        }

        /// <summary>
        /// Deletion sends stub rows that carry only partner_id (from RcId) and the two timestamps.
        /// version_uts is the server clock, and system_version_uts falls back to currentTime when
        /// the contract has none.
        /// </summary>
        internal Task<int> DeleteSubjectsAsync(string rcConnectionString, int localSiteId, DateTime currentTime, List<tRA_SetSubj_DestinationContract> subjects)
        {
            RcSubjectRepository rcSubjectRepository = new RcSubjectRepository(rcConnectionString);

            List<tRA_SetSubj> rcSubjectsToDelete = new List<tRA_SetSubj>();
            foreach (tRA_SetSubj_DestinationContract subjectItem in subjects)
            {
                tRA_SetSubj rcSubjectToDelete = new tRA_SetSubj() { version_uts = DateTime.Now, system_version_uts = subjectItem.system_version_uts ?? currentTime, partner_id = subjectItem.RcId };
                rcSubjectsToDelete.Add(rcSubjectToDelete);
            }

            return rcSubjectRepository.DeleteSubjects(rcSubjectsToDelete);
        }

        /// <summary>
        /// Passes straight through to the repository's default warehouse lookup for the site.
        /// </summary>
        internal Task<tRA_SetSubj> GetDefaultWarehouseAsync(string plainTextConnectionString, int localSiteId)
        {
            return new RcSubjectRepository(plainTextConnectionString).GetDefaultWarehouseAsync(localSiteId);
        }
    }
}
