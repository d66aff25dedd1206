using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Comrade.RetailProducts
{
	/// <summary>
	/// Client of the product web service (SOAP 1.1, document/literal) at Url: the products a user owns, product
	/// information and the user's keys. Each call runs on its own WebClient, and its completed event is raised on
	/// the synchronization context of the caller.
	/// </summary>
	public class ProductServices
	{
		internal const string Namespace = "http://webservices.example/products";
		private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

		private readonly List<WebClient> calls = new List<WebClient>();

		public event GetOwnedProductsCompletedEventHandler GetOwnedProductsCompleted;
		public event GetProductInfoCompletedEventHandler GetProductInfoCompleted;
		public event GetComradeUserKeysCompletedEventHandler GetComradeUserKeysCompleted;

		public string Url { get; set; }

		/// <summary>
		/// The products the user of the login ticket owns.
		/// </summary>
		public void GetOwnedProductsAsync(string gpTicket)
		{
			Invoke<ComradeUserOwnedProduct>("GetOwnedProducts", new string[] { "gpTicket", gpTicket }, delegate(ComradeUserOwnedProduct[] result, Exception error, bool cancelled)
			{
				if (GetOwnedProductsCompleted != null)
					GetOwnedProductsCompleted(this, new GetOwnedProductsCompletedEventArgs(result, error, cancelled));
			});
		}

		/// <summary>
		/// The information of the products of one source; productIDs is a comma-separated list.
		/// </summary>
		public void GetProductInfoAsync(string productIDs, string source)
		{
			Invoke<ComradeProductInfo>("GetProductInfo", new string[] { "productIDs", productIDs, "source", source }, delegate(ComradeProductInfo[] result, Exception error, bool cancelled)
			{
				if (GetProductInfoCompleted != null)
					GetProductInfoCompleted(this, new GetProductInfoCompletedEventArgs(result, error, cancelled));
			});
		}

		/// <summary>
		/// The product keys of the user of the login ticket.
		/// </summary>
		public void GetComradeUserKeysAsync(string gpTicket)
		{
			Invoke<ComradeUserKey>("GetComradeUserKeys", new string[] { "gpTicket", gpTicket }, delegate(ComradeUserKey[] result, Exception error, bool cancelled)
			{
				if (GetComradeUserKeysCompleted != null)
					GetComradeUserKeysCompleted(this, new GetComradeUserKeysCompletedEventArgs(result, error, cancelled));
			});
		}

		/// <summary>
		/// Cancels the pending calls (they carry no user state); their completed events then say Cancelled.
		/// </summary>
		public void CancelAsync(object userState)
		{
			lock (calls)
			{
				foreach (WebClient call in calls.ToArray())
					call.CancelAsync();
			}
		}

		/// <summary>
		/// Posts the call of method with its parameters (name, value, name, value ...) and hands the array of T
		/// that the answer's "methodResult" element holds, or the error, to completed.
		/// </summary>
		private void Invoke<T>(string method, string[] parameters, Action<T[], Exception, bool> completed)
		{
			StringBuilder body = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(body))
			{
				writer.WriteStartElement("soap", "Envelope", SoapNamespace);
				writer.WriteStartElement("Body", SoapNamespace);
				writer.WriteStartElement(method, Namespace);
				for (int i = 0; i < parameters.Length; i += 2)
					writer.WriteElementString(parameters[i], Namespace, parameters[i + 1]);
				writer.WriteEndDocument();
			}
			WebClient client = new WebClient();
			client.Encoding = Encoding.UTF8;
			client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
			client.Headers["SOAPAction"] = "\"" + Namespace + "/" + method + "\"";
			client.UploadStringCompleted += delegate(object sender, UploadStringCompletedEventArgs e)
			{
				lock (calls)
					calls.Remove(client);
				T[] result = null;
				Exception error = e.Error;
				if (error == null && !e.Cancelled)
				{
					try
					{
						using (XmlReader reader = XmlReader.Create(new StringReader(e.Result)))
						{
							reader.ReadToFollowing(method + "Result", Namespace);
							XmlRootAttribute root = new XmlRootAttribute(method + "Result");
							root.Namespace = Namespace;
							result = (T[])new XmlSerializer(typeof(T[]), root).Deserialize(reader);
						}
					}
					catch (Exception ex)
					{
						error = ex;
					}
				}
				completed(result, error, e.Cancelled);
			};
			lock (calls)
				calls.Add(client);
			client.UploadStringAsync(new Uri(Url), "POST", body.ToString());
		}
	}
}
