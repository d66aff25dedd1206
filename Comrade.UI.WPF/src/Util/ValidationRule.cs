/*
 * WPF validation rules for nickname and email fields. Each one delegates the check to Helper and
 * returns a fixed message on failure. The length limits quoted in the messages are literals here.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using BelbeTia.GOA;

namespace Comrade.UI.WPF.Util
{
    public class NicknameValidationRule : ValidationRule
    {
        public NicknameValidationRule()
        {
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
			// Input that is not a string reaches the check as null.
			if (Helper.IsValidUniqueNick(value as string))
				return ValidationResult.ValidResult;
			else
				return new ValidationResult(false, String.Format("Invalid nickname.  Nicknames can not start with +, @ or # and must be {0} characters or less.", 20));
        }
    }

	public class EmailValidationRule : ValidationRule
	{
		public EmailValidationRule()
		{
		}

		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			if (Helper.IsValidEmail(value as string))
				return ValidationResult.ValidResult;
			else
				return new ValidationResult(false, String.Format("Invalid email address.  Emails use the format \"name@domain\" (ex. bob@company.com) and must be {0} characters or less.", 50));
		}
	}
}
