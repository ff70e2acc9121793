/*
 * Converts SNSPackage objects to and from XML using one XmlSerializer that is built on first use.
 * The first call to either method collects the package item types by name, and later calls reuse
 * that serializer.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Quatetro.Bradevo.Common.Utils;
using Quatetro.Bradevo.Service.Packages.SNSStructure;
using NLog;

namespace Quatetro.Bradevo.Service.Packages
{
    public static class SNSParser
    {
        private const string SnsPrefix = "SNS";

        private static readonly ILogger Logger = Common.Utils.Logger.Default;

        private static Type[] _packageTypesArray;
        private static XmlSerializer _pkgSerializer;

        private static void Initialize()
        {
            // Collects every non-sealed, non-abstract type in this assembly whose name starts with
            // SNS and passes them as extra types, so the serializer can write and read these
            // subclasses inside a package.
            _packageTypesArray = Assembly.GetExecutingAssembly().GetTypes()
                .Where(t => t.Name.StartsWith(SnsPrefix) && !t.IsSealed && !t.IsAbstract).ToArray();
            _pkgSerializer = new XmlSerializer(typeof(SNSPackage), _packageTypesArray);
        }

        public static string PackageToString(SNSPackage package)
        {
            if (_packageTypesArray == null) Initialize();

            using (var ms = new MemoryStream())
            using (var xmlTextWriter = new XmlTextWriter(ms, new UTF8Encoding(false)) { Formatting = Formatting.Indented })
            {
                _pkgSerializer.Serialize(xmlTextWriter, package);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        public static SNSPackage PackageFromString(string xmlString)
        {
            if (_packageTypesArray == null) Initialize();

            var reader = new StringReader(xmlString);

            SNSPackage package;
            // Any deserialization failure is logged with the raw XML and turned into a package
            // holding one SNSError, so callers receive a package instead of an exception.
            try
            {
                package = (SNSPackage)_pkgSerializer.Deserialize(reader);
            }
            catch (Exception e)
            {
                Logger.Error("SNSPackage:PackageFromString. Package " + xmlString + ". Package with a SNSError: " + e.GetType() + " " + e.Message + " " + e.StackTrace);
                package = new SNSPackage();
                package.AddPackageItems(new SNSError
                {
                    ErrorType = "PackageFromString",
                    ErrorDescription = "Bad XML: " + xmlString
                });
            }

            reader.Dispose();

            return package;
        }
    }
}
