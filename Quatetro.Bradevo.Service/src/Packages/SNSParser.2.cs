/*
 * Converts SNSPackage objects to and from XML text through one shared XmlSerializer, built lazily
 * on first use. Both public methods call Initialize while _packageTypesArray is still null, so the
 * serializer knows every SNS item subtype before it reads or writes. Reading never throws for bad
 * XML: the failure is logged and returned as a package that holds an SNSError.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Quatetro.Bradevo.Common.Utils;
using Quatetro.Bradevo.Service.Packages.SNSStructure;
using NLog;

namespace Quatetro.Bradevo.Service.Packages
{
    public static class SNSParser
    {
        private static readonly ILogger Logger = Common.Utils.Logger.Default;
        
        private const string SnsPrefix = "SNS";
        
        /// <summary>
        /// Every non-sealed, non-abstract type in this assembly whose name starts with "SNS"; null
        /// means Initialize has not run yet.
        /// </summary>
        private static Type[] _packageTypesArray;
        private static XmlSerializer _pkgSerializer;

        private static void Initialize()
        {
            // Static classes such as SNSParser count as both sealed and abstract, so this filter
            // leaves them out.
            _packageTypesArray = Assembly.GetExecutingAssembly().GetTypes()
                .Where(t => t.Name.StartsWith(SnsPrefix) &&
                            t.IsSealed == false &&
                            t.IsAbstract == false)
                .ToArray();

            // Passing the found types as extra types lets the serializer write and read subclasses
            // of the declared member types under their own type.
            _pkgSerializer = new XmlSerializer(typeof (SNSPackage), _packageTypesArray);
        }

        public static string PackageToString(SNSPackage package)
        {
            if (_packageTypesArray == null)
                Initialize();

            using (var stream = new MemoryStream())
            {
                // UTF8Encoding(false) writes no byte order mark, so the decoded string does not
                // begin with one.
                using (XmlTextWriter xtw = new XmlTextWriter(stream, new UTF8Encoding(false)))
                {
                    xtw.Formatting = Formatting.Indented;
                    _pkgSerializer.Serialize(xtw, package);
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }
        }

        public static SNSPackage PackageFromString(string xmlString)
        {
            if (_packageTypesArray == null)
                Initialize();

            // Exceptions raised before the try block, such as StringReader rejecting a null
            // string, still reach the caller.
            using var reader = new StringReader(xmlString);
            SNSPackage package;

            try
            {
                package = (SNSPackage) _pkgSerializer.Deserialize(reader);
            }
            catch (Exception e)
            {
                // Every deserialization failure ends here, and the whole input XML is copied into
                // both the log line and the returned error.
                Logger.Error("SNSPackage:PackageFromString. Package " + xmlString + ". Package with a SNSError: " + e.GetType() + " " + e.Message + " " + e.StackTrace);
                package = new SNSPackage();
                package.AddPackageItems(new SNSError {ErrorType = "PackageFromString", ErrorDescription = "Bad XML: " + xmlString});
            }

            reader.Close();
            reader.Dispose();
            return package;
        }
    }
}
