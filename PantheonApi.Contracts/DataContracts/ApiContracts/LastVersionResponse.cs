/*
 * Version check pair: the request sends a build number, and the response returns SysParamSys, a
 * message and IsOk.
 */
using System;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    public class LastVersionResponse
    {
		public SysParamSys SysParamSys { get; set; }

		public String Message { get; set; }

		public Boolean IsOk { get; set; }
	}
    public class LastVersionRequest
    {
		public Int32 anBuildNo { get; set; }
	}

}
