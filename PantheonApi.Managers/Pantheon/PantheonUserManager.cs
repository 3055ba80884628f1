/*
 * Passes user and metadata queries straight through to the injected user repository and adds no
 * logic of its own. It offers an async list of users and two synchronous DataTable reads, one
 * keyed by a document type string and one returning subject contacts.
 */
using PantheonApi.Common;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.Repositories.PantheonRepositories;
using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;
using PantheonApi.Managers.Pantheon.Interfaces;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace PantheonApi.Managers.Pantheon
{
	
	public class PantheonUserManager : IPantheonUserManager
	{
		private static AppConfig _config;
		/// <summary>
		/// Set once in the constructor; every public method delegates to this repository and
		/// returns its result unchanged.
		/// </summary>
		private readonly IPantheonUserRepository _pantheonUserRepository;

		public PantheonUserManager(IPantheonUserRepository pantheonUserRepository)
		{
			_pantheonUserRepository = pantheonUserRepository;
		}

	    public async Task<IEnumerable<PantheonUser>> GetUsers()
	    {
	        return await _pantheonUserRepository.GetUsers();
	    }

	    #region Metadata

	    public DataTable GetDocTypeTable(string docType)
	    {
	        return _pantheonUserRepository.GetDocTypeTable(docType);
	    }

	    public DataTable GetSubjectContacts()
	    {
	        return _pantheonUserRepository.GetSubjectContacts();
	    }

        #endregion

    }
}
