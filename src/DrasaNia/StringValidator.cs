/*
 * Field validators for form input. Each Validate returns whether the string passes, and on failure
 * it first shows an error through the GUI manager. CompoundValidator chains several validators,
 * and PasswordValidator is built from one. Error text is built from the stringName given to the
 * constructor.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace DrasaNia {
	public class StringValidator
	{
		protected string stringName;
		public StringValidator (string stringName)
		{
			this.stringName = stringName;

		}

		/// <summary>
		/// The base validator accepts every string and shows nothing.
		/// </summary>
		public virtual bool Validate(string str) {
			return true;
		}

		public GUIManager GUIManager {
			get {
				return Managers.GUIManager;
			}
		}

		protected void ShowError(string error) {
			// The error dialog's callback is empty, so closing it has no further effect.
			this.GUIManager.ShowError (error, b => {
			});
		}
	}

	public class CompoundValidator:StringValidator {
		private List<StringValidator> validators;
		public CompoundValidator(string stringName):base(stringName) {
			validators = new List<StringValidator> ();
		}

		public void Add(StringValidator validator) {
			validators.Add (validator);
		}

		public override bool Validate (string str)
		{
			// All stops at the first validator that fails, so at most one error shows. An empty
			// list accepts every string.
			return validators.All (validator => validator.Validate (str));
		}

	}

	public class StringLengthValidator:StringValidator {
		private int minLength;
		private int maxLength;
		public StringLengthValidator(string stringName, int minLength, int maxLength):base(stringName) {
			this.minLength = minLength;
			this.maxLength = maxLength;
		}

		public override bool Validate (string str)
		{
			// Length is checked against both limits inclusive. With min 4 and max 100, "abc" fails
			// with the "at least 4" message and "abcd" passes.
			if (str.Length < minLength) {
				ShowError(string.Format ("{0} must be at least {1} characters", stringName, minLength));
				return false;
			}
			if (str.Length > maxLength) {
				ShowError(string.Format ("{0} must be at most {1} characters", stringName, maxLength));
				return false;
			}
			return true;
		}
	}


	public class EmailValidator:StringValidator {
		public EmailValidator(string stringName):base(stringName) {
		}

		public override bool Validate (string str)
		{
			// The only test is whether the string contains "@", so "a@" passes and "user.example"
			// fails.
			var success = str.Contains ("@");
			if (!success)
				ShowError ("Not a valid email adress.");
			return success;
		}
	}

	public class PasswordValidator:StringValidator {
		private CompoundValidator validator;
		public PasswordValidator(string stringName):base(stringName) {
			// Only a non-empty check is added, so any password of one or more characters passes.
			validator = new CompoundValidator (stringName);
			validator.Add (new NonEmptyValidator (stringName));
		}
		
		public override bool Validate (string str)
		{
			return validator.Validate (str);
		}
	}

	public class NonEmptyValidator:StringValidator {
		
		public NonEmptyValidator(string stringName):base(stringName) {
		}
		
		public override bool Validate (string str)
		{
			// Both null and "" fail, with the message "<name> cannot be empty".
			if (string.IsNullOrEmpty (str)) {
				ShowError(string.Format("{0} cannot be empty", stringName));
				return false;
			}
			return true;
		}
	}



}
