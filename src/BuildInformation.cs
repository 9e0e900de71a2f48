/*
 * Holds the version both as integers and as a dotted string. The string is built from separate
 * string constants, because a const string cannot be formed from the int constants.
 * GetVersionObject parses that string into a System.Version.
 */
using System;

namespace galtetro.Screen
{
  public class BuildInformation
  {
    public const int MajorVersion = 1;
    private const string majorVersionString = "1";
    public const int MinorVersion = 0;
    private const string minorVersionString = "0";
    public const int BuildNumber = 0;
    private const string buildNumberString = "0";
    public const int Revision = 1000;
    private const string revisionString = "1000";
    /// <summary>
    /// Evaluates to "1.0.0.1000". The string constants must be kept in step with the integer
    /// constants by hand.
    /// </summary>
    public const string Version = majorVersionString + "." + minorVersionString + "." + buildNumberString + "." + revisionString;



    // There are no instances of this class.
    private BuildInformation() { }

    public static Version GetVersionObject()
    {
      return new Version(Version);
    }

  }
}
