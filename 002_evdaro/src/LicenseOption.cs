using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System;

internal class LicenseOption {
    static string encryptionKey = "Zv59WVDVf0BC2n4Nvbz7XJigLZufTSbjsN6F4wUEA0Y6436xfYA9Brt1ne008580YzXwMrf/6P==";
    private string name;
    private string description;
    public string Name { get { return name; } set { name = value; } }
    public string Description { get { return description; } set { description = value; } }

    /// <summary>
    /// Splits one decrypted line at the fixed separator: the first part becomes Name and the second
    /// becomes Description. Any further parts are ignored, and a line with no parts gives an option
    /// whose Name stays null.
    /// </summary>
    internal static LicenseOption Parse(string text)
    {
      LicenseOption option = new LicenseOption();
      string[] parts = text.Split(new string[] { "XrSmzxJAl8yrp3qI8wvcayIBtn9Wx4yTR34b8GKhKws" }, StringSplitOptions.RemoveEmptyEntries);
      if (parts.Length >= 1)
      {
        option.Name = parts[0];
      }
      if (parts.Length >= 2)
      {
        option.Description = parts[1];
      }
      return option;
    }

    /// <summary>
    /// The whole file is decrypted first and then split into lines, so a read or decrypt failure
    /// happens before anything is added. The user sees a message and gets an empty list; this
    /// method does not throw. A file that is not there gives an empty list without a message.
    /// </summary>
    internal static List<LicenseOption> LoadFromFile(string filename)
    {
      if (!File.Exists(filename))
        return new List<LicenseOption>();
      List<LicenseOption> options = new List<LicenseOption>(); try
      { 
        foreach (string line in evdaro.Encryption.Encryption.Decrypt(
          File.ReadAllText(filename), encryptionKey).Split(new string[] { "DKbbzJCQAG2AzPq7rbge4va6F72iLt4rO4vUPeuMWOw" }, StringSplitOptions.RemoveEmptyEntries))
        {
          if (!string.IsNullOrWhiteSpace(line))
          {
            // Each line is trimmed before parsing, so whitespace around a line never ends up in
            // Name or Description.
            options.Add(Parse(line.Trim()));
          }
        } }

      catch (Exception e)
      {
        MessageBox.Show(IDCam.Localization.Strings.ErrorLicenseFile,
          IDCam.Localization.Strings.Error,
          MessageBoxButton.OK,
          MessageBoxImage.Exclamation
        ); 
        Console.WriteLine(e.Message);
      }

      return options;
    }

    /// <summary>
    /// Exact, case-sensitive comparison against Name.
    /// </summary>
    internal static bool Contains(string name, List<LicenseOption> options)
    {
      return options.FirstOrDefault(option => option.Name == name) != null;
    }

    public override string ToString()
    {
      return Name + " $ " + Description;
    }
}
