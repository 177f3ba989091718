using UnityEngine;
using pellaNo.Objects;

namespace pellaNo.Manager
{
	public class gtAWSManager : gtStaticComponent<gtAWSManager>
	{
		public delegate void UploadCompleteCallback( bool success );
		
		/// <summary>
		/// A placeholder value.
		/// </summary>
		private const string AWSIdentityPoolID = "YOUR_AWS_IDENTITY_POOL_ID";
		private const string AWSPlayerPrefsKey = "aws-pending-uploads";
		
		public override void OnPostLoadInit ()
		{
			base.OnPostLoadInit ();
			
			this.Initialize();
			this.UploadPendingUploads();
		}

		private AWS.S3.S3Client s3Client;

		public void Initialize()
		{
			s3Client = new AWS.S3.S3Client( new AWS.Core.CognitoCredentials( AWSIdentityPoolID ) );
		}

		/// <summary>
		/// Sends the file's bytes to the bucket under the key. It is kept as pending until the upload succeeds, so a
		/// failed one is sent again on the next launch.
		/// </summary>
		public void UploadFile( string targetBucket, string targetKey, string filePath, UploadCompleteCallback callback = null, bool saveToPending = true ) 
		{
			if( saveToPending )
			{
				AddPendingUpload( targetBucket, targetKey, filePath );
			}
			if( s3Client == null || !System.IO.File.Exists( filePath ) )
			{
				if( callback != null ) { callback( false ); }
				return;
			}
			s3Client.PutObject( targetBucket, targetKey, System.IO.File.ReadAllBytes( filePath ), success =>
			{
				if( success )
				{
					RemovePendingUpload( targetKey );
				}
				if( callback != null ) { callback( success ); }
			} );
		}
		
		/// <summary>
		/// Sends again every upload that was kept as pending (see AddPendingUpload for how they are stored).
		/// </summary>
		void UploadPendingUploads()
		{
			string escapedPendingKeys = PlayerPrefs.GetString( AWSPlayerPrefsKey );
			if( string.IsNullOrEmpty( escapedPendingKeys ) ) { return; }
			foreach( string escapedKey in escapedPendingKeys.Split( ',' ) )
			{
				string escapedValue = PlayerPrefs.GetString( escapedKey );
				if( string.IsNullOrEmpty( escapedKey ) || string.IsNullOrEmpty( escapedValue ) ) { continue; }
				string[] bucketAndPath = WWW.UnEscapeURL( escapedValue ).Split( new string[]{ "#%#" }, System.StringSplitOptions.None );
				if( bucketAndPath.Length != 2 ) { continue; }
				UploadFile( bucketAndPath[0], WWW.UnEscapeURL( escapedKey ), bucketAndPath[1], null, false );
			}
		}
		
		/// <summary>
		/// Each pending upload is stored under its escaped key as "bucket#%#path", and the escaped
		/// key is added to a comma-separated index list.
		/// </summary>
		void AddPendingUpload( string targetBucket, string targetKey, string filePath )
		{
			// Save the pending upload for later.
			string escapedKey = WWW.EscapeURL( targetKey );
			// Escaping keeps commas in the key out of the list and the separator out of the stored
			// value.
			string escapedValue = WWW.EscapeURL( targetBucket + "#%#" + filePath );
			PlayerPrefs.SetString( escapedKey, escapedValue );
			
			// Now save the key to our total list of keys, so we can easily get found these values again.
			string escapedPendingKeys = PlayerPrefs.GetString( AWSPlayerPrefsKey );
			if( string.IsNullOrEmpty( escapedPendingKeys ) )
			{
				PlayerPrefs.SetString( AWSPlayerPrefsKey, escapedKey );
			}
			else
			{
				PlayerPrefs.SetString( AWSPlayerPrefsKey, escapedPendingKeys + "," + escapedKey );
			}
			
			PlayerPrefs.Save();
		}
		
		void RemovePendingUpload( string targetKey )
		{
			string escapedKey = WWW.EscapeURL( targetKey );
			
			// First, remove any save of this key, and it's data.
			PlayerPrefs.DeleteKey( escapedKey );
			
			// Now remove this key from the pending uploads list of keys.
			string escapedPendingKeys = PlayerPrefs.GetString( AWSPlayerPrefsKey );
			if( string.IsNullOrEmpty( escapedPendingKeys) == false )
			{
				// Rebuilding the list leaves a trailing comma, so a later split yields an empty
				// last entry.
				string[] keys = escapedPendingKeys.Split( new char[]{ ',' } );
				string newEscapedKeys = string.Empty;
				foreach( string key in keys )
				{
					if( key.Equals( escapedKey ) ) { continue; }
					newEscapedKeys += key + ",";
				}
				PlayerPrefs.SetString( AWSPlayerPrefsKey, newEscapedKeys );
			}
			
			PlayerPrefs.Save();
		}
	}
}
