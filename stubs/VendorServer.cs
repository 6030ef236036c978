// Small working replacement of the vendor's update server, which this machine cannot reach. It
// serves a folder of files: POST /updates answers the Product XML that UpdateService reads, with
// an Item for each .exe, .ini and .pdf in the folder and the licence seats it was given, and a
// GET of Url + path + name gives that file's bytes.
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace wellevia.Stubs
{
    internal class VendorServer(string folder, string productVersion, int seatsAvailable, int seatsUsed) : HttpMessageHandler
    {
        private const string Url = "https://vendor.example/files/";
        private static readonly Dictionary<string, string> Paths = new() { { ".exe", "exe/" }, { ".ini", "lang/" }, { ".pdf", "manual/" } };

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var uri = request.RequestUri!.AbsoluteUri;
            if (request.Method == HttpMethod.Post && uri == "https://vendor.example/updates")
            {
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(ProductXml()) });
            }
            var file = Files().FirstOrDefault(x => request.Method == HttpMethod.Get && uri == Url + Paths[Path.GetExtension(x)] + Path.GetFileName(x));
            return Task.FromResult(file == null
                ? new HttpResponseMessage(HttpStatusCode.NotFound)
                : new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(File.ReadAllBytes(file)) });
        }

        private IEnumerable<string> Files()
        {
            return Directory.GetFiles(folder).Where(x => Paths.ContainsKey(Path.GetExtension(x))).OrderBy(x => x);
        }

        private string ProductXml()
        {
            var items = Files().Select(file => new XElement("Item",
                new XElement("Name", Path.GetFileName(file)),
                new XElement("Size", $"{(new FileInfo(file).Length + 1023) / 1024} KB"),
                new XElement("Desc", Path.GetExtension(file) == ".ini" ? IniValue(file, "LanguageName") : string.Empty),
                new XElement("Version", FileVersion(file))));
            return new XElement("Product",
                new XElement("Url", Url),
                new XElement("PathExe", Paths[".exe"]),
                new XElement("PathIni", Paths[".ini"]),
                new XElement("PathPdf", Paths[".pdf"]),
                new XElement("Version", productVersion),
                new XElement("LSA", seatsAvailable),
                new XElement("LSU", seatsUsed),
                new XElement("Items", items)).ToString();
        }

        /// <summary>
        /// A language file's version stands in its first line, a manual's in its pdfversion__x.y__
        /// line; the program has the product's version.
        /// </summary>
        private static string FileVersion(string file)
        {
            var line = Path.GetExtension(file) switch
            {
                ".ini" => File.ReadLines(file).FirstOrDefault() ?? string.Empty,
                ".pdf" => File.ReadLines(file).FirstOrDefault(x => x.Contains("pdfversion__")) ?? string.Empty,
                _ => string.Empty
            };
            return Regex.Match(line, @"\d+(?:\.\d+)+").Value;
        }

        private static string IniValue(string file, string key)
        {
            return File.ReadLines(file).Select(x => x.Split('=')).Where(x => x.Length == 2 && x[0].Trim() == key).Select(x => x[1].Trim()).FirstOrDefault() ?? string.Empty;
        }
    }
}
