/*
 * Loads job definitions from a CSV text asset into a list and answers lookups on it: a random job
 * id for an industry, and a job's display text or industry by id. InitData is the only place the
 * jobs list is assigned, so it has to run before any lookup.
 */
using System.Collections.Generic;
using pellaNo;
using pellaNo.Utilities;
using UnityEngine;

public class JobsData
{
  public List<Job> jobs;

  public void InitData(TextAsset JOBSCSV)
  {
    if (JOBSCSV == null)
    {
      gtLogger.LogError("JobData", "The Jobs csv is null.");
      return;
    }

    jobs = new List<Job>();
    List<List<string>> allCsvData = gtCSV.GetCSVDataFromTextAsset(JOBSCSV);
    // Row 0 is skipped as the header. The logged row number is row + 1 so it matches 1-based
    // spreadsheet numbering.
    for (int row = 1; row < allCsvData.Count; row++)
    {
      Job rowData = GetDataFromRow(allCsvData[row]);
      if (rowData != null)
      {
        jobs.Add(rowData);
      }
      else
      {
        gtLogger.LogError("JobData", "There was an issue parsing job data on row {0} of the csv file.", row + 1);
      }
    }
  }

  public string GetRandomJobId(string industry)
  {
    if (jobs.Count == 0)
    {
      gtLogger.LogWarning("JobData", "The job list is empty.");
      return string.Empty;
    }

    List<Job> filteredJobs = new List<Job>();
    for (int i = 0; i < jobs.Count; i++)
    {
      if (jobs[i].industry == industry)
      {
        filteredJobs.Add(jobs[i]);
      }
    }

    if (filteredJobs.Count == 0)
    {
      gtLogger.LogWarning("JobData", "There are no jobs with that industry");
      return string.Empty;
    }

    // The integer Random.Range excludes its upper bound, so every index from 0 to Count-1 can be
    // picked with equal odds.
    return filteredJobs[Random.Range(0, filteredJobs.Count)].jobId;
  }

  public string GetJobDisplayText(string jobId)
  {
    // Linear scan where the first matching id wins if ids repeat. An unknown id yields an empty
    // string rather than null.
    for (int i = 0; i < jobs.Count; i++)
    {
      if (jobs[i].jobId == jobId)
      {
        return jobs[i].displayText;
      }
    }

    return string.Empty;
  }

  public string GetJobIndustry(string jobId)
  {
    for (int i = 0; i < jobs.Count; i++)
    {
      if (jobs[i].jobId == jobId)
      {
        return jobs[i].industry;
      }
    }

    return string.Empty;
  }

  private Job GetDataFromRow(List<string> csvRow)
  {
    // Only a blank id rejects the row. A blank industry or display text is logged, but the job is
    // still kept.
    string indexString = GetCsvCell(csvRow, 0);
    if (string.IsNullOrEmpty(indexString))
    {
      gtLogger.LogError("Job Parsing", "Job data has a blank unique_id.");
      return null;
    }

    Job job = new Job();

    job.jobId = indexString;

    job.industry = GetCsvCell(csvRow, 1);
    if (string.IsNullOrEmpty(job.industry))
    {
      gtLogger.LogError("JobData", "Job {0} has a blank industry.", indexString);
    }

    job.displayText = GetCsvCell(csvRow, 2);
    if (string.IsNullOrEmpty(job.displayText))
    {
      gtLogger.LogError("JobData", "Job {0} has a blank displayText.", indexString);
    }

    return job;
  }

  /// <summary>
  /// Short rows read as empty strings instead of throwing on an out-of-range index.
  /// </summary>
  private string GetCsvCell(List<string> csvLine, int index)
  {
    if (index < csvLine.Count)
    {
      return csvLine[index];
    }

    return string.Empty;
  }

  public class Job
  {
    public string jobId;
    public string industry;
    public string displayText;
  }
}
