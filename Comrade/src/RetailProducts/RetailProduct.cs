/*
 * Product keys are modeled as bindable records, and two parameter providers look up a key string
 * for a parameter name in a Product's key list. ProductKey raises PropertyChanged only when a
 * setter receives a value that differs from the stored one. Both providers scan the keys in
 * enumeration order and return the first key whose Title matches the parameter, ignoring case.
 * They return null when the product, its key list or a match is missing.
 * StrippedProductKeyProvider differs only in removing whitespace and hyphens from the matched key
 * before returning it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;

using BelbeTia.Core;

namespace Comrade.RetailProducts
{
	public class ProductKey : INotifyPropertyChanged
	{
		private string key;
		private string title;
		private int productID;
		private int activationCount;
		private int remainingActivationCount;
		private string description;
		private DateTime expirationDate;
		private string purpose;

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region Properties
		public string Key
		{
			get
			{
				return key;
			}
			set
			{
				// Equal values return early, so listeners get no event when a value is assigned
				// again unchanged.
				if (this.key == value)
					return;
				this.key = value;
				OnPropertyChanged("Key");
			}
		}

		public string Title
		{
			get
			{
				return title;
			}
			set
			{
				if (this.title == value)
					return;
				this.title = value;
				OnPropertyChanged("Title");
			}
		}

		public int ProductID
		{
			get
			{
				return productID;
			}
			set
			{
				if (this.productID == value)
					return;
				this.productID = value;
				OnPropertyChanged("ProductID");
			}
		}

		public int ActivationCount
		{
			get
			{
				return activationCount;
			}
			set
			{
				if (this.activationCount == value)
					return;
				this.activationCount = value;
				OnPropertyChanged("ActivationCount");
			}
		}

		public int RemainingActivationCount
		{
			get
			{
				return remainingActivationCount;
			}
			set
			{
				if (this.remainingActivationCount == value)
					return;
				this.remainingActivationCount = value;
				OnPropertyChanged("RemainingActivationCount");
			}
		}

		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				if (this.description == value)
					return;
				this.description = value;
				OnPropertyChanged("Description");
			}
		}

		public DateTime ExpirationDate
		{
			get
			{
				return expirationDate;
			}
			set
			{
				if (this.expirationDate == value)
					return;
				this.expirationDate = value;
				OnPropertyChanged("ExpirationDate");
			}
		}

		public string Purpose
		{
			get
			{
				return purpose;
			}
			set
			{
				if (this.purpose == value)
					return;
				this.purpose = value;
				OnPropertyChanged("Purpose");
			}
		}
		#endregion

		private void OnPropertyChanged(string property)
		{
			// PropertyChanged is null when nothing has subscribed, so the check avoids invoking a
			// null delegate.
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(property));
		}
	}

	public class ProductKeyProvider : IParameterProvider
	{

		private Product product;
		public ProductKeyProvider(Product product)
		{
			this.product = product;
		}
		#region IParameterProvider Members

		string IParameterProvider.GetValue(string param)
		{
			if (product == null || product.ProductKeys == null)
				return null;

			foreach (ProductKey pk in product.ProductKeys)
			{
				// Null entries are skipped and later duplicates are never reached. A null param
				// matches a key whose Title is also null, because Compare treats two nulls as
				// equal.
				if (pk != null && string.Compare(pk.Title, param, true) == 0)
				{
					return pk.Key;
				}
			}
			return null;
		}

		#endregion
	}

	public class StrippedProductKeyProvider : IParameterProvider
	{

		private Product product;
		public StrippedProductKeyProvider(Product product)
		{
			this.product = product;
		}
		#region IParameterProvider Members


		/// <summary>
		/// Every other character is kept in order, so "AB12-CD 34" becomes "AB12CD34". A null key
		/// stays null.
		/// </summary>
		private string strip(string s)
		{
			if (s == null)
				return null;
			StringBuilder sb = new StringBuilder();
			foreach (char c in s)
			{
				if(!Char.IsWhiteSpace(c) && c != '-')
				{
					sb.Append(c);
				}
			}
			return sb.ToString();
		}


		string IParameterProvider.GetValue(string param)
		{
			if (product == null || product.ProductKeys == null)
				return null;

			foreach (ProductKey pk in product.ProductKeys)
			{
				if (pk != null && string.Compare(pk.Title, param, true) == 0)
				{
					// This is the same first-match lookup as ProductKeyProvider, but the returned
					// key has its separators removed.
					return strip(pk.Key);
				}
			}
			return null;
		}

		#endregion
	}
}
