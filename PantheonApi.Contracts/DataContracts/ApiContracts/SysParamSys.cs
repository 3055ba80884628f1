/*
 * Holds a build number and an assembly version string, returned inside LastVersionResponse.
 */
using System;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
	public class SysParamSys
	{
		public Int32 BuildNo { get; set; }

		public String SyncApiAssemblyVersion { get; set; }
	}
}
