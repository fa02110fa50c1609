/*
 * Keeps a user id, a keep-logged-in flag and a last-used port number, and saves them as a
 * three-field comma-separated string that the string constructor reads back. Only IsKeepLoggedIn
 * notifies a listener, and only on a real change.
 */
using UnityEngine;

public class PriviNexConfig
{
	public delegate void VoidDelegate();
	
	public VoidDelegate onKeepLoggedInChanged;
	
	private string userId;
	private bool isKeepLoggedIn;
    private int lastlyUsedPortNumberForBuildTogether = 6190;

	public PriviNexConfig()
	{
		userId = string.Empty;
		isKeepLoggedIn = false;
	}

	public PriviNexConfig(string contents)
		: this()
	{
		if (string.IsNullOrEmpty(contents))
			return;

		string[] pairs = contents.Split(',');
		// Exactly three fields are required. A user id containing a comma produces more fields, so
		// the whole string is ignored and the defaults stay.
		if (pairs.Length != 3)
		{
			return;
		}
		userId = pairs[0];
		isKeepLoggedIn = bool.Parse(pairs[1]);
        lastlyUsedPortNumberForBuildTogether = int.Parse(pairs[2]);

	}

    public int LastlyUsedPortNumberForBuildTogether
    {
        get
        {
            return lastlyUsedPortNumberForBuildTogether;
        }
        set
        {
            lastlyUsedPortNumberForBuildTogether = value;
        }
    }
	public string UserId
	{
		get {
			return userId;
		}
		set {
			userId = value;
		}
	}

	public bool IsKeepLoggedIn
	{
		get 
		{
			return isKeepLoggedIn;
		}
		set 
		{
			if(value == isKeepLoggedIn)
			{
				return;
			}
			
			isKeepLoggedIn = value;
			
			if(onKeepLoggedInChanged != null) 
			{
				onKeepLoggedInChanged();
			}
		}
	}

    override public string ToString()
    {
        string ret = this.userId 
            + "," + this.isKeepLoggedIn
            + "," + this.lastlyUsedPortNumberForBuildTogether;
        return ret;
    }
}
