using System;
using System.Text;

namespace torsatra.Common.Util
{
    /// <summary>
    /// The extension forms of CommonUtil's conversions and hashes.
    /// </summary>
    public static class CommonUtilExtensions
    {
        public static T GetObjTranNull<T>(this object obj)
        {
            return CommonUtil.GetObjTranNull<T>(obj);
        }

        public static string JsonFormateSerializer(this object jsonObject)
        {
            return CommonUtil.JsonFormateSerializer(jsonObject);
        }

        public static String CalculateSHA1Hash(this String input, Encoding encoding)
        {
            return CommonUtil.CalculateSHA1Hash(input, encoding);
        }

        public static String CalculateMD5Hash(this String input, Encoding encoding)
        {
            return CommonUtil.CalculateMD5Hash(input, encoding);
        }

        public static int CalculateHashCode(this String input, Encoding encoding)
        {
            return CommonUtil.CalculateHashCode(input, encoding);
        }
    }
}
