using System;
using System.IO;
using Reporting;

// Loads the settings file named on the command line, prints the licence fields it read, then
// this machine's digest and hardware inventory, read through WMI (the file WMI_DATA names).
internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: Example <settings file>");
            return 2;
        }
        IniFormat.DocumentSettings settings = new IniFormat.DocumentSettings();
        settings.ReplaceTokens(args[0]);
        Console.WriteLine("Enabled:     " + settings.IsEnabled);
        Console.WriteLine("Created:     " + settings.CreatedDate.ToString("yyyy-MM-dd"));
        Console.WriteLine("Caption:     " + settings.Caption);
        Console.WriteLine("Kind:        " + settings.Kind + ", priority " + settings.Priority);
        Console.WriteLine("Seats/users: " + settings.MaxSeats + "/" + settings.MaxUsers);
        Console.WriteLine("Summary:     " + settings.Summary);
        Console.WriteLine("Location:    " + settings.Location);
        Console.WriteLine("Digest:      " + new IniFormat().ToHexDigest());
        StringWriter inventory = new StringWriter();
        IniFormat.CollectInventory().WriteTo(inventory);
        Console.WriteLine("Inventory:   " + inventory);
        return 0;
    }
}
