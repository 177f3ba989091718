/*
 * Runs command lists loaded from JSON resources, one command at a time, through a fixed-size pool
 * of command buffers. RunCommandBuffer loads and parses a list, reserves a buffer and stores an
 * optional callback for that buffer. DoCommand feeds commands to that callback, or else to the
 * controller set with SetController. It advances when the handler returns true and retries the
 * command on a later call when it returns false. When a buffer runs out it is released, and the
 * buffer at the end of the pool becomes active.
 */
using pellaNo.Collections;
using pellaNo.Objects;
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
namespace pellaNo.Manager
{
    /// <summary>
    /// Handles commands when the current buffer has no callback, following the same rule of
    /// advancing on true and retrying on false.
    /// </summary>
    public abstract class gtCommandBufferController
    {
        public abstract bool HandleCommand(gtCommand cmd);
    }

    // Return true means move to the next command. False means process the current again
    public sealed class gtCommandBufferManager : gtStaticComponent<gtCommandBufferManager>
    {
        /// <summary>
        /// When set for a buffer, it is used instead of the controller.
        /// </summary>
        public delegate bool HandleCommandCB(gtCommand cmd);

        /// <summary>
        /// For each buffer slot, the command last passed to NextCommand; DoCommand stops when the
        /// active command equals it, which ends the loop after a handler returns false.
        /// </summary>
        private gtCommand[] m_lastCmdBegunProcessing;
        private gtPool<gtCommandBuffer> m_commandPool;
        private HandleCommandCB[] m_commandCallbacks;
        private gtCommandBufferController m_commandBufferController;
        private gtCommandBuffer m_activeCmdBuffer;
        /// <summary>
        /// Index into the per-buffer arrays for the running buffer; -1 until a buffer starts.
        /// </summary>
        private int m_currentBuffer = -1;
        public CommandManagerInfo managerInfo;

        /// <summary>
        /// The pool ends up null, so Init must run again before RunCommandBuffer can reserve a
        /// buffer.
        /// </summary>
        public void Destroy()
        {
            if (m_commandPool != null)
            {
                m_commandPool.ReleaseAll();
                m_commandPool.Destroy();
            }

            m_commandPool = null;
            m_commandBufferController = null;
            m_lastCmdBegunProcessing = null;
            m_activeCmdBuffer = null;
        }

        /// <summary>
        /// The pool and both arrays are sized from managerInfo.numberOfBuffers, so slot indices run
        /// from 0 to numberOfBuffers-1.
        /// </summary>
        public void Init()
        {
            m_commandPool = new gtPool<gtCommandBuffer>(managerInfo.numberOfBuffers);
            m_commandCallbacks = new HandleCommandCB[managerInfo.numberOfBuffers];
            m_lastCmdBegunProcessing = new gtCommand[managerInfo.numberOfBuffers];
            m_activeCmdBuffer = null;
        }

        public void SetController<T>() where T : gtCommandBufferController, new()
        {
            m_commandBufferController = new T();
        }

        /// <summary>
        /// Loading and parsing come first, so a bad resource reserves no buffer. On success the new
        /// buffer's slot is Count - 1 of the pool, its retry marker is cleared and the callback,
        /// which may be null, is stored.
        /// </summary>
        public gtErrorCode RunCommandBuffer(string resourceName, HandleCommandCB callback)
        {
            List<object> cmdData;
            gtErrorCode error = LoadData(resourceName, out cmdData);
            if (error != gtErrorCode.Success)
            {
                return error;
            }

            // The reserved buffer becomes the active one at once, taking over from any buffer that
            // was running.
            m_activeCmdBuffer = m_commandPool.Reserve();
            m_activeCmdBuffer.Clear();
            error = m_activeCmdBuffer.Init(cmdData);
            if (error == gtErrorCode.Success)
            {
                m_currentBuffer = m_commandPool.Count - 1;
                m_lastCmdBegunProcessing[m_currentBuffer] = null;
                m_commandCallbacks[m_currentBuffer] = callback;
            }
            else
            {
                m_commandPool.Release(m_activeCmdBuffer);
            }

            return gtErrorCode.Success;
        }

        /// <summary>
        /// Does nothing until SetController has been called, even when a callback is registered.
        /// </summary>
        public void DoCommand()
        {
            if (m_commandBufferController == null)
            {
                return;
            }

            gtCommand cmd = GetActiveCommand();
            // Runs commands until none is left or the active one is the one just processed.
            // Example: a handler returns false, so NextCommand stores that command as begun and
            // returns it again. The loop then exits, and the command is retried on the next
            // DoCommand call.
            while (cmd != null && cmd != GetCommandBegunProcessing())
            {
                bool nextCommand = true;

                // Special commands
                if (cmd.Name == gtCommandBuffer.CommandNameEnd)
                {
                    // End leaves the current jump without advancing; if a different command
                    // becomes active, the loop goes on with it.
                    nextCommand = false;
                    m_activeCmdBuffer.LeaveJump();
                }
                else if (cmd.Name == gtCommandBuffer.CommandNameReturn)
                {
                    // Return leaves jumps until the buffer has no active command, which makes
                    // NextCommand release it.
                    nextCommand = false;
                    while (m_activeCmdBuffer.GetActiveCommand() != null)
                    {
                        m_activeCmdBuffer.LeaveJump();
                    }
                }
                else if (m_currentBuffer < m_commandCallbacks.Length && m_commandCallbacks[m_currentBuffer] != null)
                {
                    // The buffer's own callback takes precedence over the controller.
                    nextCommand = m_commandCallbacks[m_currentBuffer].Invoke(cmd);
                }
                else if (m_commandBufferController != null)
                {
                    nextCommand = m_commandBufferController.HandleCommand(cmd);
                }

                cmd = NextCommand(nextCommand, cmd);
            }

            // A command that asked to be processed again stays pending for the next call. Any
            // other buffer still active after the loop is cleared and released, and the one now
            // at the end of the pool becomes active.
            if (cmd != null)
            {
                m_lastCmdBegunProcessing[m_currentBuffer] = null;
            }
            else if (m_activeCmdBuffer != null)
            {
                m_activeCmdBuffer.Clear();
                m_commandPool.Release(m_activeCmdBuffer);
                m_activeCmdBuffer = m_commandPool.GetEnd();
            }
        }

        public gtCommand GetActiveCommand()
        {
            if (m_activeCmdBuffer == null)
            {
                return null;
            }

            return m_activeCmdBuffer.GetActiveCommand();
        }

        public gtCommand GetCommandBegunProcessing()
        {
            if (m_lastCmdBegunProcessing == null)
            {
                return null;
            }

            // Reads the marker of the pool's last slot, the same slot m_currentBuffer holds once a
            // buffer is running.
            return m_lastCmdBegunProcessing[m_commandPool.Count - 1];
        }

        public void MoveToNextCommand()
        {
            if (m_activeCmdBuffer == null)
            {
                return;
            }

            m_activeCmdBuffer.MoveToNextCommand();
        }

        public bool HasActiveCommand()
        {
            if (m_activeCmdBuffer == null)
            {
                return false;
            }

            return m_activeCmdBuffer.GetActiveCommand() != null;
        }

        protected override void OnAwake()
        {
            // Resets to a fresh pool and arrays each time the component wakes.
            Destroy();
            Init();
        }

        /// <summary>
        /// Checks in order that a pool slot is free, the resource folder is set and the name ends
        /// in .json. It then loads the text asset from the folder and parses it as a JSON array.
        /// commands stays null on every failure.
        /// </summary>
        private gtErrorCode LoadData(string resourceName, out List<object> commands)
        {
            commands = null;
            if (m_commandPool == null || !m_commandPool.CanReserve())
            {
                return gtLogger.LogError("managers", gtErrorCode.OutOfSpace);
            }

            if (string.IsNullOrEmpty(managerInfo.resourceFolder))
            {
                return gtLogger.LogError("managers", gtErrorCode.BadData, "The command list directory is not set");
            }

            if (!resourceName.EndsWith(".json"))
            {
                return gtLogger.LogError("managers", gtErrorCode.BadData, "Trying to load a non json file as a command list.");
            }

            TextAsset commandData = gtFileManager.LoadResource<TextAsset>(new AssetPath(managerInfo.resourceFolder, resourceName));
            if (commandData == null)
            {
                gtLogger.LogError("managers", "Could not load command list: {0}{1}", managerInfo.resourceFolder, resourceName);
                return gtErrorCode.ReadFailed;
            }

            commands = (List<object>)Json.Deserialize(commandData.text);

            if (commands == null)
            {
                return gtLogger.LogError("managers", gtErrorCode.BadData, string.Format("Could not parse json for command list: {0}", resourceName));
            }

            return gtErrorCode.Success;
        }

        /// <summary>
        /// Advances only when asked, then records cmd as begun for the current slot. If the buffer
        /// has no command left, it is released and its callback dropped. The buffer at the pool's
        /// end then becomes active, and its active command is returned.
        /// </summary>
        private gtCommand NextCommand(bool moveToNextCommand, gtCommand cmd)
        {
            gtCommand nextCommand = null;
            if (moveToNextCommand)
            {
                MoveToNextCommand();
            }
            m_lastCmdBegunProcessing[m_currentBuffer] = cmd;
            nextCommand = GetActiveCommand();
            if (nextCommand == null)
            {
                m_commandPool.Release(m_activeCmdBuffer);
                m_commandCallbacks[m_currentBuffer] = null;
                m_currentBuffer = m_commandPool.Count - 1;
                m_activeCmdBuffer = m_commandPool.GetEnd();
                nextCommand = GetActiveCommand();
            }

            return nextCommand;
        }
    }

    /// <summary>
    /// Settings for the manager: numberOfBuffers sizes the pool and the per-buffer arrays, and
    /// resourceFolder is combined with the resource name in LoadData.
    /// </summary>
    [System.Serializable]
    public class CommandManagerInfo
    {
        public int numberOfBuffers = 3;
        public string resourceFolder = "GameContent/CommandLists";
    }
}
