/*
 * Builds a new identifier for a site from a random UUID, using Java library types for the
 * big-integer arithmetic and the string building.
 */
using java.math;
using java.util;
using System;
using java.lang;
using Exception = System.Exception;

namespace PantheonApi.Common
{
    public static class DataUtils
    {
        /// <summary>
        /// Joins both UUID halves into one absolute value and writes it in base 62 by repeated
        /// division, then reverses because remainders arrive least significant first. For example,
        /// siteId 5 and value 63 give "511".
        /// </summary>
        public static string GetNewUid(int siteId)
        {
            string inputAscii = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
            UUID uuid = UUID.randomUUID();

            BigInteger lsb = new BigInteger(uuid.getLeastSignificantBits().ToString());
            BigInteger msb = new BigInteger(uuid.getMostSignificantBits().ToString());

            msb = msb.shiftLeft(64);
            BigInteger bInt = lsb.add(msb).abs();
            StringBuffer b = new StringBuffer();

            while (!bInt.equals(BigInteger.ZERO))
            {
                BigInteger[] dnr = bInt.divideAndRemainder(new BigInteger(java.lang.String.valueOf(inputAscii.Length)));
                bInt = dnr[0];
                b.append(inputAscii.ToCharArray()[dnr[1].intValue()]);
            }
            b.reverse();
            return siteId + b.toString();
        }
    }
}
