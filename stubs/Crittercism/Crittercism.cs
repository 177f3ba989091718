// Stand-in for the Crittercism crash-reporting SDK (the Crittercism.CrittercismUnity and
// CrittercismIOS entry points, and the game's Android Crittercism_Wrapper). Nothing is reported
// anywhere: breadcrumbs, handled exceptions, user data and transactions are logged.
using System;
using UnityEngine;

namespace Crittercism
{
    public static class CrittercismUnity
    {
        public static void LeaveBreadcrumb(string breadcrumb)
        {
            CrittercismLog.Breadcrumb(breadcrumb);
        }

        public static void LogHandledException(string message)
        {
            CrittercismLog.Exception(message);
        }
    }

    internal static class CrittercismLog
    {
        public static void Breadcrumb(string breadcrumb)
        {
            Debug.Log("Crittercism breadcrumb: " + breadcrumb);
        }

        public static void Exception(string message)
        {
            Debug.Log("Crittercism handled exception: " + message);
        }

        public static void Transaction(string what, string name)
        {
            Debug.Log("Crittercism transaction " + what + ": " + name);
        }
    }
}

public static class CrittercismIOS
{
    public static void LeaveBreadcrumb(string breadcrumb)
    {
        Crittercism.CrittercismLog.Breadcrumb(breadcrumb);
    }

    /// <summary>
    /// Only the exception's message is logged, and a null exception logs the text "null"; the real
    /// Crittercism SDK sends a handled exception to its crash-reporting service, stack trace
    /// included.
    /// </summary>
    public static void LogHandledException(Exception exception)
    {
        Crittercism.CrittercismLog.Exception(exception == null ? "null" : exception.Message);
    }

    public static void EndTransaction(string name)
    {
        Crittercism.CrittercismLog.Transaction("ended", name);
    }

    public static void FailTransaction(string name)
    {
        Crittercism.CrittercismLog.Transaction("failed", name);
    }
}

public class Crittercism_Wrapper
{
    public static Crittercism_Wrapper Instance { get; private set; }

    public static void Init(GameObject owner, string appId)
    {
        Debug.Log("Crittercism app id: " + appId);
        if (Instance == null)
        {
            Instance = new Crittercism_Wrapper();
        }
    }

    public void LeaveBreadcrumb(string breadcrumb)
    {
        Crittercism.CrittercismLog.Breadcrumb(breadcrumb);
    }

    public void LogHandledException(Exception exception)
    {
        Crittercism.CrittercismLog.Exception(exception == null ? "null" : exception.Message);
    }

    public void SetUsername(string username)
    {
        Debug.Log("Crittercism user name: " + username);
    }

    public void SetValue(string value, string key)
    {
        Debug.Log("Crittercism metadata " + key + " = " + value);
    }

    public void BeginTransaction(string name)
    {
        Crittercism.CrittercismLog.Transaction("begun", name);
    }

    public void EndTransaction(string name)
    {
        Crittercism.CrittercismLog.Transaction("ended", name);
    }

    public void FailTransaction(string name)
    {
        Crittercism.CrittercismLog.Transaction("failed", name);
    }
}
