// Stand-in for the network's product web service (the store), not the real one: a SOAP service whose product
// information comes from data/products.txt. It is unpaid: nobody owns anything and has no key unless a test's own
// call to Own sets it for a login ticket, until the server starts again.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace ComradeServer
{
    public static class ProductService
    {
        private const string Ns = "http://webservices.example/products";
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

        /// <summary>The columns of products.txt, named as the service's ComradeProductInfo names them.</summary>
        private static readonly string[] Columns =
            { "ProductID", "ProductTypeID", "FileID", "GameID", "Source", "Name", "Summary", "Price", "InfoUrl", "AddToCartUrl", "Icon", "Image", "Description" };

        private static readonly string[] OwnedColumns = { "ProductID", "ProductTypeID", "FileID", "GameID", "Source", "Name", "Summary" };

        private static readonly object sync = new object();

        /// <summary>What each login ticket owns: owned product elements and key elements.</summary>
        private static Dictionary<string, List<XElement>> owned = new Dictionary<string, List<XElement>>();
        private static Dictionary<string, List<XElement>> keys = new Dictionary<string, List<XElement>>();

        /// <summary>products (POST, SOAP 1.1): GetOwnedProducts, GetProductInfo, GetComradeUserKeys.</summary>
        public static void Register(StandInServer server)
        {
            lock (sync)
            {
                owned = new Dictionary<string, List<XElement>>();
                keys = new Dictionary<string, List<XElement>>();
            }
            server.Map("products", ctx => Answer(server, ctx));
        }

        /// <summary>
        /// Gives the user of <paramref name="ticket"/> the catalogue's product <paramref name="productId"/>, with a key
        /// of that title when <paramref name="keyTitle"/> is not null.
        /// </summary>
        public static void Own(StandInServer server, string ticket, int productId, string keyTitle, string key)
        {
            XElement info = Info(server.ReadTable("products.txt").First(r => r[0] == productId.ToString()));
            XElement product = new XElement(XName.Get("ComradeUserOwnedProduct", Ns),
                OwnedColumns.Select(c => new XElement(XName.Get(c, Ns), (string)info.Element(XName.Get(c, Ns)))),
                new XElement(XName.Get("OrderDate", Ns), DateTime.Now));
            lock (sync)
            {
                List(owned, ticket).Add(product);
                if (keyTitle != null)
                    List(keys, ticket).Add(new XElement(XName.Get("ComradeUserKey", Ns),
                        new XElement(XName.Get("ProductID", Ns), productId),
                        new XElement(XName.Get("Title", Ns), keyTitle),
                        new XElement(XName.Get("Key", Ns), key)));
            }
        }

        private static List<XElement> List(Dictionary<string, List<XElement>> table, string ticket)
        {
            List<XElement> list;
            if (!table.TryGetValue(ticket, out list))
                table[ticket] = list = new List<XElement>();
            return list;
        }

        private static XElement Info(string[] row)
        {
            return new XElement(XName.Get("ComradeProductInfo", Ns),
                Columns.Select((c, i) => new XElement(XName.Get(c, Ns), i < row.Length ? row[i] : string.Empty)));
        }

        private static void Answer(StandInServer server, HttpListenerContext ctx)
        {
            XElement call;
            using (StreamReader reader = new StreamReader(ctx.Request.InputStream))
                call = XDocument.Load(reader).Root.Element(Soap + "Body").Elements().First();
            Func<string, string> arg = name => (string)call.Element(XName.Get(name, Ns)) ?? string.Empty;
            IEnumerable<XElement> result;
            lock (sync)
            {
                switch (call.Name.LocalName)
                {
                    case "GetOwnedProducts":
                        result = List(owned, arg("gpTicket")).ToList();
                        break;
                    case "GetComradeUserKeys":
                        result = List(keys, arg("gpTicket")).ToList();
                        break;
                    case "GetProductInfo":
                        string[] ids = arg("productIDs").Split(',');
                        result = server.ReadTable("products.txt").Where(r => ids.Contains(r[0]) && r[4] == arg("source"))
                            .Select(Info).ToList();
                        break;
                    default:
                        StandInServer.Reply(ctx, 500, "text/plain", "no method " + call.Name.LocalName);
                        return;
                }
            }
            string method = call.Name.LocalName;
            XDocument answer = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                new XElement(Soap + "Body", new XElement(XName.Get(method + "Response", Ns),
                    new XElement(XName.Get(method + "Result", Ns), result)))));
            StandInServer.Reply(ctx, 200, "text/xml; charset=utf-8", answer.ToString(SaveOptions.DisableFormatting));
        }
    }
}
