/*
 * Exception that can carry a property name, kept in one private field that both Message and
 * PropertyName read.
 */
using System;
using System.Globalization;

namespace GarraLia.RemotingSharedLib.Exceptions
{
	public class PreferencesNullDefaultValueException : Exception
	{
		string _propertyName;
		
		static readonly string GENERIC_MESSAGE;
		static PreferencesNullDefaultValueException()
		{
			GENERIC_MESSAGE = "Property default value could not be null.";
		}
		
		public PreferencesNullDefaultValueException() : this(GENERIC_MESSAGE) 
		{      	         	
		}
 
		public PreferencesNullDefaultValueException(string propertyName)
		{
			_propertyName = propertyName;
		}
	
		public PreferencesNullDefaultValueException(string message, Exception innerException) : base(message, innerException) 
		{

		}

		/// <summary>
		/// Appends the stored property name on a new line when it is non-empty; with name Timeout
		/// the text ends in "Property name Timeout". Instances built with message and cause have no
		/// name, so they return base.Message unchanged.
		/// </summary>
		public override string Message
		{
			get 
			{					
				string message = base.Message;
				if (!string.IsNullOrEmpty(_propertyName)) 
				{
					message += Environment.NewLine + string.Format(CultureInfo.CurrentCulture, "Property name {0}", _propertyName);
				}
				return message;
			}
		}
		
		public virtual string PropertyName 
		{ 
			get 
			{ 
				return _propertyName; 
			} 
		}
	}
}
