// Stand-in for the device address-book plug-in: contacts are read from a small text file named by
// FilePath (one contact a line: first name, last name, emails separated by ';'), else none.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class Contact
{
	public string FirstName;
	public string LastName;
	public Texture2D PhotoTexture;
	public List<string> Emailes = new List<string>();
}

public static class Contacts
{
	public static string FilePath;
	public static List<Contact> ContactsList = new List<Contact>();

	public static IEnumerator LoadContactList()
	{
		ContactsList = new List<Contact>();
		if (FilePath != null && File.Exists(FilePath))
		{
			foreach (var line in File.ReadAllLines(FilePath).Where(l => l.Trim().Length > 0))
			{
				var parts = line.Split(',');
				ContactsList.Add(new Contact
				{
					FirstName = parts[0].Trim(),
					LastName = parts.Length > 1 ? parts[1].Trim() : "",
					Emailes = parts.Length > 2 ? parts[2].Split(';').Select(e => e.Trim()).Where(e => e.Length > 0).ToList() : new List<string>()
				});
			}
		}
		yield return null;
	}
}
