/*
 * Loads game data files, text assets, general assets and movies. Asset-bundle content is tried
 * first, and the Unity Resources folder is the fallback. LoadBlFileData checks a header on a raw
 * byte buffer against the expected data code and version, then decompresses the payload when the
 * header's compressed flag is set. The asset loaders write normalized extensions and paths back
 * into the AssetPath they receive. The asynchronous loader moves from the bundle callback to a
 * Resources coroutine when the bundle has no matching asset. Movies are resolved through
 * LoadedMovieFiles first, then by matching file names in streaming assets.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using pellaNo;
using pellaNo.IO;
using System.IO;

namespace pellaNo.Manager
{
public class AssetPath
{
	public string path;
	public string fileName;
	public string extension;
	public AssetPath(string path, string fileName) : this(path, fileName, string.Empty)
	{
	}

	public AssetPath(string path, string fileName, string extension)
	{
		this.path = path;
		this.fileName = fileName;
		this.extension = extension;
	}
}

public static class gtFileManager
{
	public delegate void AssetLoadedCallback<T>(T loadedAsset, object data = null);
	public delegate void AssetBundleLoadedCallback<T>(AssetPath assetPath, AssetLoadedCallback<T> onLoadedAsset, T loadedAsset, object data = null);

	public static readonly string FileHeaderTag			= "BLFF";
	public static readonly string UnityFileHeaderTag	= "BLUF";
	public const int FileHeaderCompressedFlag			= 1;

	/// <summary>
	/// Holds the version read from the header of the most recent file rejected for a version
	/// mismatch.
	/// </summary>
	public static int LastFailedVersionNumber = 0;
	public static Dictionary<string, string> LoadedMovieFiles = new Dictionary<string, string>();

	public static gtErrorCode LoadBlFileData(byte[] bufferData, int dataCode, int version, out gtBuffer outBuffer)
	{
		if( bufferData == null || bufferData.Length < 1 )
		{
			outBuffer = null;
			return gtLogger.LogError("managers", gtErrorCode.EndOfFile, string.Empty);
		}

		outBuffer = new gtBuffer(bufferData);

		gtErrorCode readError = gtErrorCode.Success;
		outBuffer.BeginRead();
		gtFileHeader fileHeader = new gtFileHeader();
		readError = fileHeader.Read(outBuffer);

		// A buffer without a recognized header is accepted as it is, and outBuffer still wraps the
		// whole raw input.
		if (readError == gtErrorCode.NotBlFile)
		{
			return gtErrorCode.Success;
		}

		if(fileHeader.dataCode != dataCode)
		{
			outBuffer = null;
			gtLogger.LogError("managers", "Bad Data Code");
			return gtLogger.LogError("managers", gtErrorCode.BadDataCode, string.Empty);
		}

		if(fileHeader.version != version)
		{
			outBuffer = null;
			LastFailedVersionNumber = fileHeader.version;
			return gtLogger.LogError("managers", gtErrorCode.BadVersion, string.Empty);
		}

		// This is the only path that replaces outBuffer with a new buffer holding the decompressed
		// bytes.
		if(gtHelpers.GetBitState(fileHeader.fileFlag, FileHeaderCompressedFlag))
		{
			CompressionType type = CompressionType.ZLib;
			// Native decompression is used unless the "new_compression_code" kill switch is
			// active, in which case ZLib is used.
			if ( ! KillSwitchManager.IsKilled("new_compression_code"))
				type = CompressionType.NativeCode;

			var decompressedBuffer = gtCompression.Uncompress(outBuffer, fileHeader.fileSize, type);
			outBuffer.EndRead();
			if (decompressedBuffer == null)
			{
				outBuffer = null;
				return gtLogger.LogError("managers", gtErrorCode.BadData, string.Empty);
			}
			outBuffer = new gtBuffer(decompressedBuffer);
		}
		else
		{
			outBuffer.EndRead();
		}

		return gtErrorCode.Success;
	}

	public static gtErrorCode LoadAllTextFilesFromResource(string directory, string searchPattern, out List<TextAsset> textAssets)
	{
		// Remove slash at beginnings.
		if (!string.IsNullOrEmpty(directory) && directory[0] == '/')
			directory = directory.Substring(1);

		// Remove slash at end if present
		if (!string.IsNullOrEmpty(directory) && directory[directory.Length - 1] == '/')
			directory = directory.Remove(directory.Length - 1);

		// Only the bundle lookup lowercases the directory; the Resources lookup below uses it as
		// given.
		string path = string.Format("assets/resources/{0}", directory.ToLower());
		textAssets = gtAssetBundleManager.LoadAllFiles<TextAsset>(path);

		List<TextAsset> resourceTextAssets = ResourcesLoader.LoadAllResourcesOfType<TextAsset>(directory);

		// Iterating backwards keeps the indices still to be visited valid after RemoveAt. Bundle
		// assets win over Resources assets with the same name: bundle [a, b] plus Resources [b, c]
		// gives [a, b, c], with b taken from the bundle.
		for (int i = resourceTextAssets.Count - 1; i >= 0; --i)
		{
			for (int j = 0; j < textAssets.Count; ++j)
			{
				if (resourceTextAssets[i].name == textAssets[j].name)
				{
					resourceTextAssets.RemoveAt(i);
					break;
				}
			}
		}

		textAssets.AddRange(resourceTextAssets);

		for (int i = 0; i < textAssets.Count; i++)
		{
			if (textAssets[i].name == "readme")
			{
				textAssets.RemoveAt(i);
				// The index steps back so that the element shifted into slot i is checked too.
				i--;
			}
		}

		return gtErrorCode.Success;
	}

	public static T LoadResource<T>(AssetPath assetPath) where T : UnityEngine.Object
	{
		if(!string.IsNullOrEmpty(assetPath.extension) && assetPath.extension[0] != '.')
			assetPath.extension = assetPath.extension.Insert(0, ".");

		// The bundle is searched by file name plus extension only, with no path. For path "ui",
		// file "icon" and extension "png", the bundle key is "icon.png" and the fallback below is
		// "ui/icon".
		T asset = gtAssetBundleManager.LoadFile<T>(assetPath.fileName + assetPath.extension);

		if(asset == null)
		{
			if(!string.IsNullOrEmpty(assetPath.path) && !assetPath.path.EndsWith("/"))
				assetPath.path += "/";

			// The Resources lookup drops the extension and uses the path joined with the file
			// name.
			asset = Resources.Load<T>(assetPath.path + assetPath.fileName);
		}
		return asset;
	}

	public static void LoadResourceAsync<T>(AssetLoadedCallback<T> onAssetLoaded, AssetPath assetPath, object data = null) where T : UnityEngine.Object
	{
		if(onAssetLoaded == null)
		{
			gtLogger.LogError("manager", "Can't load asset async without a callback for the loaded asset. Aborting.");
			return;
		}

		if(!string.IsNullOrEmpty(assetPath.extension) && assetPath.extension[0] != '.')
			assetPath.extension = assetPath.extension.Insert(0, ".");

		// OnLoadFromAssetBundle is handed over as the continuation, along with the caller's
		// callback and data.
		gtAssetBundleManager.LoadFileAsync(assetPath, OnLoadFromAssetBundle, onAssetLoaded, data);
	}

	private static void OnLoadFromAssetBundle<T>(AssetPath assetPath, AssetLoadedCallback<T> onAssetLoaded, T loadedAsset, object data = null) where T : UnityEngine.Object
	{
		if(loadedAsset != null)
			onAssetLoaded(loadedAsset, data);
		else
		{
			if(!string.IsNullOrEmpty(assetPath.path) && !assetPath.path.EndsWith("/"))
				assetPath.path += "/";

			// The Resources fallback runs as a coroutine on the game manager, so the callback
			// fires on a later frame.
			gtGameManager.Instance.StartCoroutine(WaitForAssetLoad(assetPath, onAssetLoaded, data));
		}
	}

	static IEnumerator WaitForAssetLoad<T>(AssetPath assetPath, AssetLoadedCallback<T> onAssetLoaded, object data) where T : UnityEngine.Object
	{
		ResourceRequest request = Resources.LoadAsync<T>(assetPath.path + assetPath.fileName);
		yield return request;
		// If Resources has no match, request.asset is null, and the callback receives null.
		onAssetLoaded((T)request.asset, data);
	}

	public static bool PlayMovieFile(string movieName, FullScreenMovieControlMode controlMode = FullScreenMovieControlMode.Hidden)
	{
		gtCrittercism.LeaveBreadcrumb("Attempting to Play video.");
		
		try
		{
			if (LoadedMovieFiles.ContainsKey(movieName))
				return Handheld.PlayFullScreenMovie(LoadedMovieFiles[movieName], Color.black, controlMode);

			string softUpdateMovie = null;

			string[] fileNames = Directory.GetFiles(Application.streamingAssetsPath);

			for (int i = 0; i < fileNames.Length; ++i)
			{
				// make sure the file name minus extensions matches our movieName
				string justFileName = Path.GetFileNameWithoutExtension(fileNames[i]);
				string[] fileNameToken = justFileName.Split(new char[] { '_' });

				string checkFileName = fileNameToken[0];
				// The last underscore-separated token is dropped before comparing.
				// "intro_movie_3.mp4" yields "intro_movie", while a name with no underscore, such
				// as "intro.mp4", is kept whole as "intro".
				for (int j = 1; j < fileNameToken.Length - 1; ++j)
				{
					checkFileName = checkFileName + "_" + fileNameToken[j];
				}
				
				if (checkFileName == movieName)
				{
					// you have to remove the preceding path in order for iOS to read the movie file.
					softUpdateMovie = Path.GetFileName(fileNames[i]);
					break;
				}
			}

			if (softUpdateMovie != null)
			{
				return Handheld.PlayFullScreenMovie(softUpdateMovie, Color.black, controlMode);
			}

			gtLogger.LogError("movie", "Tried to play movie {0}, but it was not present in the softupdate or streamingassets.", movieName);
		}
		catch (Exception e)
		{
			// Exceptions are logged, and the method then returns false, the same result as when no
			// movie matches.
			gtCrittercism.LogHandledException(e);
		}

		return false;
	}
}
}
