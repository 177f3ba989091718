/*
 * Subclasses gtNetworkManager without adding or overriding any members, so it behaves exactly as
 * its base.
 */
using UnityEngine;
using pellaNo.Utilities;

public class NetworkManager : pellaNo.Manager.gtNetworkManager
{
}
