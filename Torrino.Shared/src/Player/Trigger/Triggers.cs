/*
 * Maps a base file name to the rule text that RuleEngine evaluates for that file, and offers a
 * lookup that strips the folder and extension first. TestData fills in sample rules covering each
 * comparison, text values and mixed and/or chains. The samples are written against the names that
 * Telemetry.TestData supplies.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Torrino.Shared.Player.Trigger
{
    public class Triggers : ITriggers
    {
        public Dictionary<string, string> Assets { get; set; }

        public Triggers()
        {
            Assets = new Dictionary<string, string>();
        }

        /// <summary>
        /// Returns an empty string when there are no rules, no rule for the name, or the lookup
        /// throws. clips/7.mp4 looks up key 7.
        /// </summary>
        public string Rule(string fileName)
        {
            try
            {
                if (Assets.Count <= 0)
                    return "";

                fileName = Path.GetFileNameWithoutExtension(fileName);
                if (Assets.ContainsKey(fileName))
                {
                    return Assets[fileName];
                }
            }
            catch
            { 
                return "";
            }

            return "";
        }

        //Examples:
        //"POLLEN == 200 AND Temperature == 25 AND FORECAST == Rain"
        //"Pollen == 200 or Temperature == 25 and Forecast == Rain"
        //"POLLEN == 200 and Temperature == 25 or Forecast == Sun"

        public void TestData()
        {
            // Each sample key stands for a file name. The rule text uses telemetry names on the
            // left and literals on the right, as ResolveMathOperators expects.
            Assets.Add("1","Temperature == 25");
            Assets.Add("2","Temperature != 30");
            Assets.Add("3","Temperature > 15");
            Assets.Add("COOP24P7_Picnic", "Temperature > 20");
            Assets.Add("4","Temperature < 30");
            Assets.Add("5","Temperature >= 25");
            Assets.Add("6","Temperature <= 25");
            Assets.Add("7","Forecast == Rain");
            Assets.Add("8","Forecast != Sun");
            Assets.Add("9","Forecast == Rain and Pollen == 200");
            Assets.Add("10","Forecast == Sun or Pollen >= 200");
            Assets.Add("11","Pollen >= 200 or Forecast == Sun");
            Assets.Add("12","Temperature >= 30");
            Assets.Add("13","Pollen >= 500 and Temperature >= 30");
            Assets.Add("14","Pollen >= 200 and Temperature >= 25 or Forecast == Sun");
            Assets.Add("15", "Pollen >= 100 and Temperature >= 10 or Forecast == Rain");
            Assets.Add("16", "Pollen >= 200 or Temperature >= 10 or Forecast == Rain");
            Assets.Add("17", "Pollen == 200 and Temperature == 25 and Forecast == Rain");
            // Rules 18 to 20 rely on RuleEngine lower-casing the statement, so AND and And act
            // like and.
            Assets.Add("18", "Pollen == 200 AND Temperature == 25 And Forecast == Rain");
            Assets.Add("19", "POLLEN == 200 AND Temperature == 25 AND FORECAST == Rain");
            Assets.Add("20", "POLLEN == 200 AND Temperature == 25 AND FORECAST == Rain and POLLEN == 200 AND Temperature == 25 AND FORECAST == Rain");
            // Read with and before or. With pollen 200, temperature 25 and forecast Rain, this is
            // True or (True and True), which is True.
            Assets.Add("21", "POLLEN == 200 or Temperature == 25 and FORECAST == Rain");
            Assets.Add("22", "POLLEN == 200 and Temperature == 25 or FORECAST == Sun");
            // Mixes a numeric right side with a text value. Converting the forecast text to a
            // number throws, so Evaluate returns Exception, while carrot on the right would be
            // compared as text.
            Assets.Add("23", "Forecast == 99 and Temperature == carrot");
        }
    }
}
