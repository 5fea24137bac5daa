/*
 * Decides whether the internet is reachable by pinging two fixed public hosts in parallel and
 * reporting success if either answers. IsHostAvailable logs every failure, whether a bad status or
 * an exception, and turns it into false.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using MotionCatalyst.Logging;

namespace TelnoRen.Utilities.Network;

public static class NetworkConnectivity
{
	public static bool IsConnectedToInternet()
	{
		return IsInternetConnectionAvailable();
	}

	public static bool IsHostAvailable(string site)
	{
		try
		{
			using var ping = new Ping();
			// Sends a synchronous ping with the library's default timeout, so each call blocks its
			// thread until a reply or a timeout.
			var reply = ping.Send(site);

			if (reply is not null && reply.Status == IPStatus.Success)
			{
				Log.General.Info("Found internet connection to " + site + ".");
				return true;
			}

			if (reply is not null)
			{
				Log.General.Info("Ping failed to " + site + " with status: " + reply.Status.ToString());
			}

			return false;
		}
		catch (Exception e)
		{
			Log.General.Info("Ping failed to " + site + " with exception.");
			return false;
		}
	}

	// Function to check for internet connection
	private static bool IsInternetConnectionAvailable()
	{
		bool[] results;
		string[] sitesList = { "www.google.com", "www.baidu.com" };

		try
		{
			// initial the array
			results = new bool[sitesList.Length];

			// parallel sites detection
			Parallel.For(0,
				sitesList.Length,
				i =>
				{
					if (IsHostAvailable(sitesList[i]))
					{
						results[i] = true;
					}
					else
					{
						results[i] = false;
					}
				});

			// if any website is available, means internet connected
			if (results.Any(result => result))
			{
				return true;
			}

			return false;
		}
		catch (Exception)
		{
			// Any exception will returns false.
			return false;
		}
	}
}
