// Stand-in for the PC: its firmware tables (who made it) and its Thunderbolt controllers' driver.
// The PC is a text file of key=value lines: the path in HOST_MACHINE, else machine.txt beside the program.
using System;
using System.Collections.Generic;
using System.IO;

namespace HostMachine
{
    public class TbtController
    {
        public string Name;
        public string Ssid;
        public string Version;
        internal int m_line;
    }

    public class FirmwareImage
    {
        public string Ssid;
        public string Version;

        // Throws when the file is missing or holds no version.
        public static FirmwareImage Load(string fileName)
        {
            string[] lines = File.ReadAllLines(fileName);
            var image = new FirmwareImage { Ssid = HostPc.Value(lines, "Ssid"), Version = HostPc.Value(lines, "Version") };
            if (string.IsNullOrEmpty(image.Version))
            {
                throw new InvalidDataException(fileName + " holds no firmware version");
            }
            return image;
        }
    }

    public static class HostPc
    {
        static string FileName
        {
            get { return Environment.GetEnvironmentVariable("HOST_MACHINE") ?? Path.Combine(AppContext.BaseDirectory, "machine.txt"); }
        }

        public static string Manufacturer
        {
            get { return Value(File.ReadAllLines(FileName), "Manufacturer"); }
        }

        // Throws on a controller line that is not name;SSID;version.
        public static List<TbtController> Controllers
        {
            get
            {
                var controllers = new List<TbtController>();
                string[] lines = File.ReadAllLines(FileName);
                for (int i = 0; i < lines.Length; i++)
                {
                    if (Key(lines[i]) == "Controller")
                    {
                        string[] parts = lines[i].Substring(lines[i].IndexOf('=') + 1).Split(';');
                        if (parts.Length != 3)
                        {
                            throw new InvalidDataException("Unreadable controller: " + lines[i]);
                        }
                        controllers.Add(new TbtController { Name = parts[0].Trim(), Ssid = parts[1].Trim(), Version = parts[2].Trim(), m_line = i });
                    }
                }
                return controllers;
            }
        }

        // The controller refuses an image made for another SSID; else it takes the image's version.
        public static void Flash(TbtController controller, FirmwareImage image)
        {
            if (!string.Equals(controller.Ssid, image.Ssid, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(controller.Name + " refuses an image for SSID " + image.Ssid);
            }
            string[] lines = File.ReadAllLines(FileName);
            controller.Version = image.Version;
            lines[controller.m_line] = "Controller=" + controller.Name + ";" + controller.Ssid + ";" + controller.Version;
            File.WriteAllLines(FileName, lines);
        }

        internal static string Value(string[] lines, string key)
        {
            foreach (string line in lines)
            {
                if (Key(line) == key)
                {
                    return line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            return null;
        }

        static string Key(string line)
        {
            int index = line.IndexOf('=');
            return index < 0 ? null : line.Substring(0, index).Trim();
        }
    }
}
