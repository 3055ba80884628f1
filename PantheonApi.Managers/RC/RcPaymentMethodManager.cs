/*
 * Maps incoming payment method contracts to tRA_SetPayMet rows and hands them to
 * RcPaymentMethodRepository for insert or update, and reads rows back by code, id, change window
 * or page. Each call creates its own repository from the passed connection string, so calls share
 * no state. Reads through GetPaymentMethodsAsync have trailing spaces stripped from code, while
 * the other reads return code as stored.
 */
using PantheonApi.Common;
using PantheonApi.Contracts.DataContracts.RC;
using PantheonApi.Data.DbModels.RC;
using PantheonApi.Data.Repositories.RcRepositories;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PantheonApi.Managers.RC
{
    public class RcPaymentMethodManager
    {
        /// <summary>
        /// Builds one new row per contract and inserts all of them in a single repository call; the
        /// returned count comes from the repository. Each row gets a fresh uid from
        /// DataUtils.GetNewUid for the local site and is stamped with that site id.
        /// </summary>
        internal Task<int> InsertPaymentMethodsAsync(string rcConnectionString, int localSiteId, DateTime currentTime, IEnumerable<tRA_SetPayMet_DestinationContract> pantheonPaymentMethodsToInsert)
        {
            List<tRA_SetPayMet> rcPaymentMethodsToInsert = new List<tRA_SetPayMet>();
            foreach (tRA_SetPayMet_DestinationContract pantheonPaymentMethod in pantheonPaymentMethodsToInsert)
            {
                // A null, empty or whitespace payment_method falls back to "O". version_uts is the
                // server clock at mapping time, while system_version_uts keeps the source stamp
                // and uses currentTime only when the source has none.
                tRA_SetPayMet rcPaymentMethodToInsert = new tRA_SetPayMet()
                {
                    code = pantheonPaymentMethod.code,
                    discount_factor = 0,
                    name = pantheonPaymentMethod.name,
                    payment_method = string.IsNullOrWhiteSpace(pantheonPaymentMethod.payment_method) ? "O" : pantheonPaymentMethod.payment_method,
                    payment_type_uid = DataUtils.GetNewUid(localSiteId),
                    picture_id = null,
                    site_id = localSiteId,
                    version_uts = DateTime.Now,
                    system_version_uts = pantheonPaymentMethod.system_version_uts ?? currentTime,
                    PantheonId = pantheonPaymentMethod.PantheonId
                };

                rcPaymentMethodsToInsert.Add(rcPaymentMethodToInsert);
            }

            return new RcPaymentMethodRepository(rcConnectionString).InsertPaymentMethods(rcPaymentMethodsToInsert);
        }

        /// <summary>
        /// Builds partial rows holding only the fields to change, with payment_type_id taken from
        /// the contract's RcId to name the existing row. Fields such as site_id and the uid are not
        /// set on these objects, and all rows go in one UpdatePaymentMethods call.
        /// </summary>
        internal Task<int> UpdatePaymentMethodsAsync(string rcConnectionString, int localSiteId, DateTime currentTime, IEnumerable<tRA_SetPayMet_DestinationContract> pantheonPaymentMethodsToUpdate)
        {
            List<tRA_SetPayMet> rcPaymentMethodsToUpdate = new List<tRA_SetPayMet>();
            foreach (tRA_SetPayMet_DestinationContract pantheonPaymentMethod in pantheonPaymentMethodsToUpdate)
            {
                tRA_SetPayMet rcPaymentMethodToUpdate = new tRA_SetPayMet()
                {
                    name = pantheonPaymentMethod.name,
                    payment_method = string.IsNullOrWhiteSpace(pantheonPaymentMethod.payment_method) ? "O" : pantheonPaymentMethod.payment_method,
                    version_uts = DateTime.Now,
                    system_version_uts = pantheonPaymentMethod.system_version_uts ?? currentTime,
                    code = pantheonPaymentMethod.code,
                    payment_type_id = pantheonPaymentMethod.RcId
              };

                rcPaymentMethodsToUpdate.Add(rcPaymentMethodToUpdate);
            }

            return new RcPaymentMethodRepository(rcConnectionString).UpdatePaymentMethods(rcPaymentMethodsToUpdate);
        }

        public Task<IEnumerable<tRA_SetPayMet>> GetPaymentMethodsByCodeAsync(string plainTextConnectionString, IEnumerable<string> codes)
        {
            return new RcPaymentMethodRepository(plainTextConnectionString).GetPaymentMethodsByCodesAsync(codes);
        }


        public Task<IEnumerable<tRA_SetPayMet>> GetPaymentMethodsBIdsAsync(string plainTextConnectionString, IEnumerable<int> ids)
        {
            return new RcPaymentMethodRepository(plainTextConnectionString).GetPaymentMethodsByIdsAsync(ids);
        }

        public Task<IEnumerable<tRA_SetPayMet>> GetPaymentMethodsByCodeAndChangedAsync(string plainTextConnectionString, IEnumerable<string> codes, DateTime from, DateTime to)
        {
            return new RcPaymentMethodRepository(plainTextConnectionString).GetPaymentMethodsByCodesAndChangedAsync(codes, from, to);
        }

        /// <summary>
        /// Optional from/to and skip/take are forwarded to the repository as given for filtering
        /// and paging. The loop then trims trailing spaces from each code in place, e.g. "GOT  "
        /// becomes "GOT", before the same sequence is returned.
        /// </summary>
        public async Task<IEnumerable<tRA_SetPayMet>> GetPaymentMethodsAsync(string plainTextConnectionString, int localSiteId, DateTime? from = null, DateTime? to = null, int? skip = null, int? take = null)
        {
            IEnumerable<tRA_SetPayMet> unformattedPaymentMethods = await new RcPaymentMethodRepository(plainTextConnectionString).GetPaymentMethodsAsync(localSiteId, from, to, skip, take);

            foreach (tRA_SetPayMet unformattedPaymentMethod in unformattedPaymentMethods)
            {
                unformattedPaymentMethod.code = unformattedPaymentMethod.code.TrimEnd();
            }

            return unformattedPaymentMethods;
        }

        internal async Task<int> DeletePaymentMethodsAsync(string rcConnectionString, int localSiteId, DateTime currentTime, List<tRA_SetPayMet_DestinationContract> rcPaymentMethodsToDelete)
        {
            return rcPaymentMethodsToDelete.Count;
        }
    }
}
