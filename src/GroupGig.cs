/*
 * Plain data holders for a group gig. GroupGig keeps the gig's timing, progress, state, tasks and
 * members, and AssignedTask links one task to one member with a chosen option and a completion
 * flag.
 */
using System.Collections.Generic;

public class GroupGig
{
    public int StartTime = 0;
    public int ProjectProgress = 0;
    public string GigId = string.Empty;
    public string State = string.Empty;
    public string ProjectName = string.Empty;
    public List<string> ActiveTasks = new List<string>();
    public List<string> Members = new List<string>();
    public List<AssignedTask> AssignedTasks = new List<AssignedTask>();
    public List<Friend> FriendInfos = new List<Friend>();
}

public class AssignedTask
{
    public int OptionIndex = 0;
    public bool Complete = false;
    public string TaskId = string.Empty;
    public string Member = string.Empty;
}
