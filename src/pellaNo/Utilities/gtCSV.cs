using System.Collections.Generic;

using UnityEngine;

using System.IO;

namespace pellaNo.Utilities
{

    /// <summary>
    /// A set of methods to work with CSV files and data
    /// </summary>
    public class gtCSV
    {


    /// <summary>
    /// Get collection of CSV files from a directory
    /// </summary>
    /// <param name="path">The absolute path of a directory</param>
    /// <returns>A list of absolute paths to CSV files</returns>
    public static List<string> Editor_GetCSVFilesFromPath( string path )
    {
        // Only top-level files are returned; subdirectories are not searched.
        string[] files = Directory.GetFiles( path );
        
        List<string> csvFiles = new List<string>();
        foreach( string file in files )
        {
            // Do not return file names that are empty, start with a dot
            // or do not have the .csv extension
            string fileName = Path.GetFileNameWithoutExtension(file);
            if(fileName == string.Empty || fileName[0] == '.'){continue;}
            // The match is case-sensitive, so ".CSV" files are skipped.
            if(Path.GetExtension(file) != ".csv"){continue;}
            csvFiles.Add(file);
        }

        return csvFiles;
    }


    /// <summary>
    /// Gets the data from a CSV file.
    /// </summary>
    /// <returns>The list of values from the CSV file, null if the file is empty</returns>
    /// <param name="path">Path to a CSV file</param>
    public static List<List<string>> GetCSVData( string path )
    {
        string[] lines = File.ReadAllLines(path);
        List<List<string>> valuesArray = new List<List<string>>();
        // A file with no lines gives null, but a file of blank lines gives a list of empty rows.
        if(lines.Length == 0)
        {
            gtLogger.LogWarning("exporters", "The file '{0}' is empty.", path);
            return null;
        }

        foreach(string line in lines)
        {
            valuesArray.Add( ParseCSVLine(line));
        }

        
        return valuesArray;
        
        
    }


    /// <summary>
    /// Gets the CSV data from text asset.
    /// </summary>
    /// <returns>The CSV data from text asset.</returns>
    /// <param name="asset">Asset.</param>
    public static List<List<string>> GetCSVDataFromTextAsset( TextAsset asset )
    {
        // Unlike GetCSVData, empty text logs an error here. A null asset throws.
        if(string.IsNullOrEmpty(asset.text))
        {
            gtLogger.LogError("exporters", "The file '{0}' is empty.", asset.name);
            return null;
        }
        StringReader sr = new StringReader( asset.text );

        List<List<string>> valuesArray = new List<List<string>>();

        string line;
        do
        {
            line = sr.ReadLine();
            if(line == null)
            {
                break;
            }
            valuesArray.Add( ParseCSVLine( line) );
        }
        while(line != null);

        return valuesArray;
    }

    /// <summary>
    /// Writes the data as CSV.
    /// </summary>
    /// <returns>The data as CSV.</returns>
    /// <param name="data">Data.</param>
    public static string WriteDataAsCSV( List<List<string>> data )
    {
        string rtn = string.Empty;
        for(int i = 0; i < data.Count; i++)
        {
            for(int j = 0; j < data[i].Count; j++)
            {
                // Every field is quoted, and each row ends with "\n", the last row included.
                rtn += "\"" + data[i][j].Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
                if(j < data[i].Count - 1)
                {
                    rtn += ",";
                }
            }
            rtn += "\n";
        }

        return rtn;
    }

    /// <summary>
    /// Writes the values as comma separated CSV columns.
    /// </summary>
    /// <returns>The array as CSV.</returns>
    /// <param name="args">Values.</param>
    public static string WriteArrayAsCsvColumn( string[] args )
    {
        string rtn = string.Empty;
        for(int i = 0; i < args.Length; i++)
        {
            // Quotes are doubled inside the caller's array, so args is changed in place. This also
            // applies to an array passed straight to WriteCsvColumn.
            if(args[i].Contains("\""))
            {
                args[i] = args[i].Replace("\"", "\"\"");
            }
            // Only values containing commas are wrapped in quotes. A comma follows every value,
            // the last one too: {"a,b", "c"} yields "a,b",c, with a trailing comma.
            if(args[i].Contains(","))
            {
                rtn += "\"" + args[i] + "\",";
            }
            else
            {
                rtn += args[i] + ",";
            }
        }

        return rtn;
    }

    public static string WriteCsvColumn( params string[] args )
    {
        return WriteArrayAsCsvColumn( args );
    }


    // PRIVATE FUNCTIONS

    /// <summary>
    /// Parses the CSV line.
    /// </summary>
    /// <returns>The CSV line.</returns>
    /// <param name="line">Line.</param>
    static List<string> ParseCSVLine( string line )
    {
        List<string> rtn = new List<string>();
        string currVal = string.Empty;
        bool inQuotes = false;
        // Quote characters are never kept; they only switch how commas are handled. A backslash
        // keeps the next character literally, even a quote or comma, and a backslash at the very
        // end is dropped.
        for(int i = 0; i < line.Length; i++)
        {
            char c = line[i];
            if(c == ',')
            {
                // comma is a value separator when not in quotes
                if( inQuotes )
                {
                    currVal = currVal + c;
                }
                else
                {
                    rtn.Add( currVal );
                    currVal = string.Empty;
                }
            }
            else if(c == '"')
            {
                // toggles if we are in quotes or not
                inQuotes = !inQuotes;
            }
            else if( c == '\\' )
            {
                // Add the character after
                i++;
                if(i < line.Length)
                {
                    currVal = currVal + line[i];
                }
            }
            else
            {
                currVal = currVal + c;
            }
        }

        // We have a value with no delimiter after it. We want to add it now.
        if(currVal != string.Empty)
        {
            rtn.Add(currVal);
        }
        else
        {
            // We need to also add an empty string if the last character was a comma or a closing quote.
            if(line.Length > 0 && (line[line.Length-1] == ',' || line[line.Length-1] == '"'))
            {
                rtn.Add(currVal);
            }
        }

        // Example: a,"b,c", gives ["a", "b,c", ""]. A final quoted empty field, as in a,"", is
        // added, so that line gives ["a", ""]. An empty line gives an empty
        // list.
        return rtn;
    }
}

}
