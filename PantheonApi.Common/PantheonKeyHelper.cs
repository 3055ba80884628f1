using System;
using System.Linq;

namespace PantheonApi.Common
{
    // Pantheon document keys (acKey, 13 characters): two-digit year, document type, seven-digit number.
    public static class PantheonKeyHelper
    {
        // The number is the invoice's number in its fiscal ref ("workplace-device-number" or "number/workplace/device"); no ref gives 0.
        public static string GenerateMoveKeyDirect(string invoiceRef, DateTime invoiceUts, string acDocType)
        {
            var refParts = (invoiceRef ?? "").Split('-', '/');
            int.TryParse(invoiceRef != null && invoiceRef.Contains("/") ? refParts[0] : refParts.Last(), out var number);
            return _generateKey(invoiceUts, acDocType, number);
        }

        public static string GenerateCashRegisterKey(int journalId, DateTime endUts, string acDocType) => _generateKey(endUts, acDocType, journalId);

        public static string GenerateSubstituteCashRegisterKey(int journalNum, DateTime endUts, string acDocType) => _generateKey(endUts, acDocType, journalNum);

        private static string _generateKey(DateTime date, string acDocType, int number) => date.ToString("yy") + acDocType + number.ToString("D7");
    }
}
