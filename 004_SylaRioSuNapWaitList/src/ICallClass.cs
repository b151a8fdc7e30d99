/*
 * Defines a COM interop interface with a fixed Guid that exposes a setup check, a product-code
 * lookup and two overloads of the accept-and-cancel data check.
 */
using System;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

namespace SylaRioSuNapWaitList
{
    [Guid("07722AAC-70FA-4D9E-B7BD-E5578C0DA853")]
    public interface ICallClass
    {
        string GetEpharmSetupChk();

        /// <param name="_jojeCode">품목코드</param>
        /// <param name="_isInpriceCheck">약품의 진료율 갱신을 체크하면 true, 갱신안하면 false</param>
        string GetEpharmCodeInfo(string _jojeCode, bool _isInpriceCheck);

        void AccpectAndCancelDataChk();

        Boolean AccpectAndCancelDataChk(String _dataType, String _fileData);
    }
}
