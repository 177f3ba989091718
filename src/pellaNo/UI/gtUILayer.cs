/*
 * Keeps an ordered queue of canvases for one UI layer, where the entry at index 0 is the one
 * shown. AddCanvas places screens by priority, while CloseCanvas and RemoveCanvas take them out.
 * Each change of the front entry goes through OpenCurrentCanvas. That call opens the new front,
 * or, once the queue is empty, calls the UI manager's ToggleConcedeCanvases with true. Closing the
 * front runs the canvas's own close callback, which reports back through OnClosedCanvas.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.Manager;
using pellaNo.Objects;

namespace pellaNo.UI
{
    public class gtUILayer
    {
        private string layerName;

        private List<gtUIManager.CanvasReference> canvasQueue = new List<gtUIManager.CanvasReference>();
        private bool showConcedeCanvases = true;

        public gtUILayer(string layerName)
        {
            this.layerName = layerName;
        }

        public string LayerName
        {
            get { return layerName; }
        }

        public bool ShowConcedeCanvases
        {
            get
            {
                return showConcedeCanvases;
            }
            set
            {
                showConcedeCanvases = value;
            }
        }

        public void RemoveCanvas(gtUIManager.CanvasReference canvas)
        {
            // Null or unknown canvases are ignored. Only removing the front entry opens another,
            // so dropping a waiting canvas leaves the shown one untouched.
            if (canvas != null && canvasQueue.Contains(canvas))
            {
                int idx = canvasQueue.IndexOf(canvas);
                canvasQueue.RemoveAt(idx);

                if (idx == 0)
                {
                    OpenCurrentCanvas();
                }
            }
        }
        public void CloseCanvas(gtUIManager.CanvasReference canvas, bool temporaryClose = false)
        {
            if (canvasQueue.Contains(canvas))
            {
                // The cast compares references. The front goes through its close callback with
                // OnClosedCanvas as completion, while a waiting canvas is handled at once.
                if (canvasQueue.Count > 0 && (object)canvas == (object)canvasQueue[0])
                {
                    canvas.closeCB(OnClosedCanvas, temporaryClose);
                }
                else
                {
                    OnClosedCanvas(canvas.canvas, temporaryClose);
                }
            }
        }
        public void AddCanvas(gtUIManager.CanvasReference newCanvas)
        {
            if (canvasQueue.Count > 0)
            {
                if (!canvasQueue.Contains(newCanvas))
                {
                    gtUIManager.Priority priority = newCanvas.canvas.priority;

                    // The new canvas goes before the first entry of strictly lower priority, so
                    // equal priorities keep arrival order. With priorities [3, 2, 1], a new 2
                    // lands before the 1.
                    for (int idx = 0; idx < canvasQueue.Count; idx++)
                    {
                        if (priority > canvasQueue[idx].canvas.priority)
                        {
                            // A higher-priority screen goes behind the front one, then the front
                            // is closed temporarily. Its removal, or its move behind the new
                            // screen when it stays queued, brings the new screen to index 0 and
                            // opens it.
                            if (idx == 0)
                            {
                                if (canvasQueue.Count > idx + 1)
                                {
                                    canvasQueue.Insert(idx + 1, newCanvas);
                                }
                                else
                                {
                                    canvasQueue.Add(newCanvas);
                                }

                                gtUIManager.CanvasReference front = canvasQueue[idx];
                                CloseCanvas(front, true);

                                // Traced with front A and new B, when the close callback reports
                                // back at once: a non-queuing A is removed, leaving [B]. A queuing
                                // A stays, so [A, B] becomes [B, A] here.
                                if (front.canvas.allowQueuing && canvasQueue.IndexOf(front) == 0)
                                {
                                    canvasQueue.RemoveAt(0);
                                    canvasQueue.Insert(1, front);
                                    OpenCurrentCanvas();
                                }
                            }
                            else if (newCanvas.canvas.allowQueuing)
                            {
                                canvasQueue.Insert(idx, newCanvas);
                            }
                            return;
                        }
                    }

                    // No lower-priority entry exists, so the canvas joins the end, but a
                    // non-queuing one is dropped instead.
                    if (newCanvas.canvas.allowQueuing)
                    {
                        canvasQueue.Add(newCanvas);
                    }
                }
            }
            else
            {
                canvasQueue.Add(newCanvas);
                OpenCurrentCanvas();
            }
        }

        private void OpenCurrentCanvas()
        {
            if (canvasQueue.Count > 0)
            {
                if (canvasQueue[0] != null)
                {
                    canvasQueue[0].openCB();

                    // Any opened canvas switches the concede canvases off through the manager,
                    // passing this layer.
                    gtStaticComponent<gtUIManager>.Instance.ToggleConcedeCanvases(false, this);
                }
                else
                {
                    // Null entries are discarded one by one until a real canvas or an empty queue
                    // is reached.
                    canvasQueue.RemoveAt(0);

                    OpenCurrentCanvas();
                }
            }
            else
            {
                gtStaticComponent<gtUIManager>.Instance.ToggleConcedeCanvases(true, this);
            }
        }

        private void OnClosedCanvas(gtCanvas canvas, bool temporaryClose = false)
        {
            // A queuing canvas closed only temporarily stays queued; any other close removes the
            // first entry holding it.
            if (!canvas.allowQueuing || !temporaryClose)
            {
                foreach (var c in canvasQueue)
                {
                    if (canvas == c.canvas)
                    {
                        RemoveCanvas(c);
                        // Stopping is required because RemoveCanvas changes the list, and
                        // continuing the foreach would throw.
                        break;
                    }
                }
            }
        }
    }
}
