/*
 * Parses a comma-separated record of host name, password, IP and port; Verify compares
 * Encrypt(pwd, pwd) with the stored password field.
 */
using System;

public class HostInfo
{
    public HostInfo(string rawStr)
    {
        string[] split = rawStr.Split(',');
        HostName = split[0];
        Password = split[1];
        IPAddress = split[2];
        Port = int.Parse(split[3]);
    }

    public string HostName { get; set; }
    public int Port { get; set; }
    public string Password { get; set; }
    public string IPAddress { get; set; }

    public bool Verify(string pwd)
    {
        return CollaborationManager.Encrypt(pwd, pwd).Equals(Password);
    }
}
