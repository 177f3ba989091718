/*
 * Player component that holds the player id, auth code and IV in memory and writes each new value
 * through to PlayerPrefs. Once loading finishes it creates the player's gtPlayerData from the
 * level-up table, and it advances energy regeneration on each update.
 */
using UnityEngine;
using System;

using pellaNo.Objects;
using pellaNo.Manager;
using pellaNo.Utilities;
using pellaNo.GameSystems;

public class gtPlayer : gtStaticComponent<gtPlayer>
{
	protected gtPlayerData playerData;

	protected string playerId = string.Empty;
	protected string authCode = string.Empty;
	protected byte[] iv = null;

    public TextAsset levelUpTable;

	public gtPlayerData Data { get { return playerData; } }
	public string PlayerId 
	{ 
		get { return playerId; } 
		set 
		{
			playerId = value;
			PlayerPrefs.SetString("player_id", value);
		}
	}
	
	public string AuthCode 
	{ 
		get { return authCode; } 
		set 
		{
			authCode = value;
			PlayerPrefs.SetString("auth_code", value);
		}
	}
	
	public byte[] IV 
	{ 
		get { 
			return iv;
		} 
		
		set 
		{
			if (value != null)
			{
				iv = value;
				// PlayerPrefs stores strings here, so the bytes are saved as Base64. A null value
				// is logged and the previous IV is kept.
				PlayerPrefs.SetString("iv", Convert.ToBase64String(value));
			}
			else
			{
				gtLogger.LogError("ERROR!","ERROR tried to set a null IV!");
			}
		}
	}

	public override void OnPostLoadInit ()
	{
		base.OnPostLoadInit ();

		playerData = new gtPlayerData(levelUpTable);
    }

    protected override void OnUpdate()
    {
        // Nothing runs while the game is loading. Energy regeneration also waits while time is
        // being synced with the server.
        if (GameManager.Instance.IsLoading)
            return;

        base.OnUpdate();

        if (GameManager.Instance.SyncingTimeWithServer)
            return;

        Data.EnergyUpdate();
    }
}
