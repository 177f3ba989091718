/*
 * Loads a table of videos from a CSV, using an asset-bundle copy when one exists and otherwise the
 * one set in the inspector, and plays videos by id. OnAwake applies the saved mute setting and
 * then builds the table. Lookups and playback do nothing while the table is null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using pellaNo;
using pellaNo.Manager;
using pellaNo.Utilities;

public class AudioManager : gtAudioManager
{
    public class VideoData
    {
        /// <summary>
        /// Fields are filled from CSV columns 0 to 3: id, file name, maximum launch plays, and a
        /// skippable flag that is true only for the value 1.
        /// </summary>
        public string id;
        public string fileName;
        public int maxLaunchPlays;
        public bool skippable;

        public VideoData()
        {
            this.id = string.Empty;
            this.fileName = string.Empty;
            this.maxLaunchPlays = 0;
            this.skippable = false;
        }
    }

    [SerializeField]
    private TextAsset VideoCSV;

    /// <summary>
    /// Keeps track of whether or not we've played the startup video already.
    /// </summary>
    public bool PlayedLaunchVideo
    {
        get { return this.playedLaunchVideo; }
        set { this.playedLaunchVideo = value; }
    }
    private bool playedLaunchVideo = false;

    /// <summary>
    /// Stays null if no CSV is assigned in the inspector.
    /// </summary>
    private List<VideoData> videos = null;

    public VideoData GetVideoData(string uniqueId)
    {
        if (this.videos != null)
        {
            for (int i = 0; i < this.videos.Count; ++i)
            {
                VideoData video = this.videos[i];
                if (video.id == uniqueId)
                {
                    return video;
                }
            }
        }
        return null;
    }

    public void PlayVideo(string uniqueId)
    {
        if (this.videos != null)
        {
            for (int i = 0; i < this.videos.Count; ++i)
            {
                VideoData video = this.videos[i];
                if (video.id == uniqueId)
                {
                    // Skippable videos can be cancelled by any input; the others play with no
                    // controls and cannot be interrupted.
                    if (video.skippable)
                    {
                        gtFileManager.PlayMovieFile(video.fileName,
                            FullScreenMovieControlMode.CancelOnInput);
                    }
                    else
                    {
                        gtFileManager.PlayMovieFile(video.fileName,
                            FullScreenMovieControlMode.Hidden);
                    }
                }
            }
        }
    }

    protected override void OnAwake()
    {
        base.OnAwake();
        // A missing key reads as 0, so sound is on by default, and any nonzero value mutes it.
        this.Mute((PlayerPrefs.GetInt("sound_is_off") == 0) ? false : true );

        this.Init();
    }

    private void Init()
    {
        if (this.VideoCSV == null)
        {
            gtLogger.LogError("audio", "The video csv is null. Please attach one in the inspector.");
            return;
        }

        TextAsset csv = gtAssetBundleManager.LoadFile<TextAsset>( this.VideoCSV.name );
        if( !csv )
        {
            csv = this.VideoCSV;
        }

        this.videos = new List<VideoData>();

        List<List<string>> csv_info = pellaNo.Utilities.gtCSV.GetCSVDataFromTextAsset(csv);

        // Don't parse header.
        for (int i = 1; i < csv_info.Count; ++i)
        {
            VideoData data = this.GetDataFromRow(csv_info[i]);
            if (data != null)
            {
                this.videos.Add(data);
            }
            else
            {
                gtLogger.LogError("audio", "There was an issue parsing job data on row {0} of the csv file.", i + 1);
            }
        }
    }
    
    private VideoData GetDataFromRow(List<string> csvRow)
    {
        string id = this.GetCsvCell(csvRow, 0);
        if (string.IsNullOrEmpty(id))
        {
            gtLogger.LogError("audio", "Video data has a blank id.");
            return null;
        }

        VideoData videoData = new VideoData();
        videoData.id = id;
        videoData.fileName = this.GetCsvCell(csvRow, 1);
        // A blank file name is only logged, and the entry is still kept.
        if (string.IsNullOrEmpty(videoData.fileName))
        {
            gtLogger.LogError("audio", "Video {0} has a blank fileName.", id);
        }

        int foo = 0;
        // TryParse writes 0 to foo when the text is not a number, so a bad or missing cell gives 0
        // plays and a video that cannot be skipped.
        int.TryParse(this.GetCsvCell(csvRow, 2), out foo);
        videoData.maxLaunchPlays = foo;

        int.TryParse(this.GetCsvCell(csvRow, 3), out foo);
        videoData.skippable = (foo == 1) ? true : false;
        
        return videoData;
    }

    private string GetCsvCell(List<string> csvLine, int index)
    {
        // A row shorter than the requested column returns an empty string.
        if (index < csvLine.Count)
        {
            return csvLine[index];
        }
        return string.Empty;
    }
}
