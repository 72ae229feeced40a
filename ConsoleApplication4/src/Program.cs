/*
 * Converts a fixed XML string to JSON with XmlJsonConverter and prints it to the console.
 */
using System;
using System.Xml.Serialization;
using www.galtavia.info;

namespace ConsoleApplication4
{
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            string strXml = "<person><name>Mike</name><age>30</age></person>";

            string strJson = new XmlJsonConverter().Xml2Json(strXml);
            // Removes any carriage returns, so only line feeds remain in the printed output.
            Console.WriteLine(strJson.Replace("\r", ""));
        }
    }
}
