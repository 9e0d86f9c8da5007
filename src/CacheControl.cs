/*
 * Holds an expiry time for a cached image and checks it against the current UTC time. It also
 * writes and reads the expiry as "EXP=" plus Unix seconds, the form used in disk cache file names.
 */
namespace WelbeBex.ImageLoader;


public class CacheControl
{

    public DateTimeOffset Expires { get; set; }


    public bool IsValid()
    {
        return this.Expires.ToUniversalTime() > DateTimeOffset.UtcNow;
    }


    internal string Serialise()
    {
        return $"EXP={this.Expires.ToUniversalTime().ToUnixTimeSeconds()}";
    }


    /// <summary>
    /// Rows other than EXP with a whole number are skipped. If none is found, Expires keeps its
    /// default value and IsValid returns false.
    /// </summary>
    internal static CacheControl? Deserialise(string str)
    {

        CacheControl rv = new();

        try
        {

            string[] rows = str.Split(';', StringSplitOptions.RemoveEmptyEntries);

            foreach (string row in rows)
            {

                string[] parts = row.Split('=', StringSplitOptions.RemoveEmptyEntries);

                if (
                    (parts.Length == 2)
                    && (parts[0] == "EXP")
                    && (long.TryParse(parts[1], out long secs))
                    )
                {
                    rv.Expires = DateTimeOffset.FromUnixTimeSeconds(secs);
                }

            }

        }
        catch { }

        return rv;

    }


}   // type: CacheControl
