/*
 * Maps "true" in any letter case to "Yes" and anything else to "No". A null input throws inside
 * the try and also gives "No".
 */
using System;

using Torrino.Shared;



namespace Torrino.Shared.Utilities
{
    public static class ConvertUtils
    {
        public static string BoolToYesNo(string boolvalue)
        {
        
            try
            {
                if (boolvalue.ToUpper() == "TRUE")
                {
                    return "Yes";
                }
                else
                {
                    return "No";
                }
            }
            catch (Exception)
            {
                return "No";
            }

        }



    }
}
