/*
 * Plain data carriers: DNAData is a request payload, and PostData with HeaderData holds a post's
 * url, headers and body.
 */
using System.Collections;

namespace galtetro.Screen
{
    public class DNAData
    {
      public string UserId;
      public string ExternalAccount;
    }

    public class HeaderData {
      public string name;
      public string value;
    }

    public class PostData {
      public string url; 
      public ArrayList headers;
      public string body;
    }

}
