/*
 * Loads an activity's component data on a BackgroundWorker and reports it through the
 * ComponentCount and ComponentProcessed events and through worker progress. The constructor fixes
 * one of two work paths. Activities implementing IExternalData walk the PSO tree and read each
 * distinct child object by name, one at a time. All other activities watch a running IV process
 * and then sweep the cache's final component list. In the external path the worker blocks on an
 * AutoResetEvent after each read, and ExternalComponentCompletedHandler releases it, so reads
 * never overlap.
 */
using System;
using System.Threading;
using System.ComponentModel;
using System.IO;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.Services;
using System.Collections.Generic;

namespace UnifiedGUI.TALLANEX.Model
{
	public class ComponentProcessor
	{
		#region Members

		private readonly IComponentActivity _activity;
		/// <summary>
		/// Set by ExternalComponentCompletedHandler to release the worker waiting in
		/// ReadExternalComponent; it starts unsignalled, so the first wait blocks.
		/// </summary>
		private readonly AutoResetEvent _processWaitEvent = new AutoResetEvent(false);
		private readonly PSOObject _root;
		private readonly BackgroundWorker _worker;

		#endregion

		#region ctor

		/// <summary>
		/// When completedAction is given it is attached to RunWorkerCompleted, so it learns of
		/// cancellation through the Cancel flag that the work methods set.
		/// </summary>
		public ComponentProcessor(IComponentActivity activity, PSOObject root, RunWorkerCompletedEventHandler completedAction = null)
		{
			_activity = activity;
			_root = root;
			_worker = new BackgroundWorker();
			_worker.WorkerSupportsCancellation = true;
			_worker.WorkerReportsProgress = true;

			if (_activity is IExternalData)
			{
				_worker.DoWork += (s, a) =>
					{
						RequestExternalComponentData(a);
					};
			}
			else
			{
				_worker.DoWork += (s, a) =>
					{
						ProcessIVFiles(a);
					};
			}
			if (completedAction != null)
			{
				_worker.RunWorkerCompleted += completedAction;
			}
		}

		#endregion

		#region Events

		public event EventHandler<ComponentCountEventArgs> ComponentCount;

		public event EventHandler<ComponentProcessedEventArgs> ComponentProcessed;

		#endregion

		#region Methods
		public BackgroundWorker GetWorker()
		{
			return _worker;
		}

		public void Start()
		{
			// BackgroundWorker throws if it is still busy, so Start must not be called again until
			// the previous run has completed.
			_worker.RunWorkerAsync();
		}

		public void Stop()
		{
			// Cancellation is cooperative: it only sets CancellationPending, which the loops poll
			// between steps; a read already requested is not aborted here.
			if (_worker.IsBusy)
			{
				_worker.CancelAsync();
			}
		}

		private void ProcessIVFiles(DoWorkEventArgs args)
		{
			ServiceLocator.Log.Debug("Starting background loading of IV files for activity: " + _activity.DisplayName);
			try
			{
				if (!_worker.CancellationPending)
				{
					var processedComponents = new HashSet<string>();

					if (_activity.IVProcess != null && !_activity.IVProcess.HasExited)
					{
						// watch for component renames
						using (var watcher = new FileSystemWatcher
						{
							Path = ServiceLocator.Cache.GetComponentPath(_activity.ID),
							NotifyFilter = NotifyFilters.FileName,
							Filter = "comp_*.iv"
						})
						{
							// A renamed file counts as a finished component. Its name drops the
							// extension and the first five characters, so comp_bolt.iv yields
							// bolt; processedComponents keeps the later sweep from reporting it
							// again.
							watcher.Renamed += (s, e) =>
							{
								var name = Path.GetFileNameWithoutExtension(e.Name).Substring(5);
								if (processedComponents.Add(name))
								{
									ComponentProcessed.Invoke(this, new ComponentProcessedEventArgs(name));
								}
							};

							watcher.EnableRaisingEvents = true;

							while (!_worker.CancellationPending)
							{
								if (_activity.IVProcess.WaitForExit(500))
								{
									break;
								}
							}
							watcher.EnableRaisingEvents = false;
						}
					}

					// process may have stopped, so get the final component count
					var comps = ServiceLocator.Cache.GetIVComponents(_activity.ID);
					var componentCount = comps.Length;

					ComponentCount.Invoke(this, new ComponentCountEventArgs(componentCount));
					ServiceLocator.Log.Debug($"Background components found: {componentCount} (processed: {processedComponents.Count})");

					if (componentCount > 0)
					{
						var i = 0;
						foreach (var componentName in comps)
						{
							if (_worker.CancellationPending)
							{
								break;
							}
							// Progress is taken before each step, so four components report 0, 25,
							// 50 and 75, and the call after the loop reports 100, or the share
							// reached if cancelled.
							_worker.ReportProgress(100 * i++ / componentCount);

							if (!processedComponents.Contains(componentName))
							{
								ComponentProcessed.Invoke(this, new ComponentProcessedEventArgs(componentName));
							}
						}

						_worker.ReportProgress(100 * i / componentCount);
					}
				}

				if (_worker.CancellationPending)
				{
					args.Cancel = true;
					ServiceLocator.Log.Debug("Background loading cancelled.");
				}
				else
				{
					ServiceLocator.Log.Debug("Completed background loading of components for activity: " + _activity.DisplayName);
				}
			}
			catch (Exception ex)
			{
				ServiceLocator.Log.Exception("Failed to process component data", ex);
			}
		}

		/// <summary>
		/// Collects the distinct object names below the root breadth-first, then reads them in that
		/// order; failures are logged and swallowed rather than surfaced as a worker error.
		/// </summary>
		private void RequestExternalComponentData(DoWorkEventArgs args)
		{
			ServiceLocator.Log.Debug("Starting background loading of data for activity: " + _activity.DisplayName);
			try
			{
				var processedNames = new HashSet<string>();
				var queueOfNames = new Queue<string>();
				var queueOfPSO = new Queue<PSOObject>();

				queueOfPSO.Enqueue(_root);
				queueOfNames.Enqueue(_root.Name);
				while (queueOfPSO.Count > 0 && !_worker.CancellationPending)
				{
                    foreach(var instance in queueOfPSO.Dequeue().Children)
                    {
                        if (instance.Child == null)
                        {
                            ServiceLocator.Log.Debug("Error instance has no child: " + instance.Name);
                            continue;
                        }
                        if (processedNames.Contains(instance.Child.Name))
                        {
                            // Previously assigned as connected, so can skip to next instance
                            continue;
                        }

                        // Deduplicating by object name means an object used by several instances
                        // is read only once.
                        processedNames.Add(instance.Child.Name);
                        queueOfNames.Enqueue(instance.Child.Name);
                        queueOfPSO.Enqueue(instance.Child);
                    }
				}

				processedNames.Clear();
				processedNames = null;

				// When the root has no usable children, its own name is the only entry and stays,
				// so the root object is read as the single component.
				if (queueOfNames.Count > 1)
				{
					// Remove first name as we don't want to retain the root name
					queueOfNames.Dequeue();
				}

				_worker.ReportProgress(0);

				var namesCount = queueOfNames.Count;
				ComponentCount.Invoke(this, new ComponentCountEventArgs(namesCount));
				ServiceLocator.Log.Debug("Background components found = " + namesCount);

				if (namesCount > 0)
				{
					var i = 0;
					while (queueOfNames.Count > 0 && !_worker.CancellationPending)
					{
						var name = queueOfNames.Dequeue();

						// Each read blocks until its handler fires, so with three names progress
						// steps through 0, 33 and 66, then 100 after the loop.
						_worker.ReportProgress(100 * i++ / namesCount, "Processing: " + name);
						ReadExternalComponent(name);
					}

					_worker.ReportProgress(100 * i / namesCount);

					if (_worker.CancellationPending)
					{
						args.Cancel = true;
						ServiceLocator.Log.Debug("Background loading cancelled.");
					}
				}
			}
			catch (Exception ex)
			{
				ServiceLocator.Log.Exception("Failed to generate component data", ex);
			}

			ServiceLocator.Log.Debug("Completed background loading of data for activity: " + _activity.DisplayName);
		}

		/// <summary>
		/// The read is made only when no cache file exists and the stored result is absent, None,
		/// Interrupted or License; otherwise the handler is called directly to keep counts in step.
		/// </summary>
		private void ReadExternalComponent(string name)
		{
			var res = _activity.GetComponentResult(name);

			// Can skip processing external components with errors (Interrupted or License return values are always retried)
			if (!File.Exists(ServiceLocator.Cache.GetComponentFile(_activity.ID, name)) &&
				(!res.HasValue || res == CADverterResult.None || res == CADverterResult.Interrupted || res == CADverterResult.License))
			{
				((IExternalData)_activity).ReadComponent(name, GetPSOForName(name).File, ExternalComponentCompletedHandler);
				// The worker cannot continue until the completion callback sets the event.
				_processWaitEvent.WaitOne();
			}
			else
			{
				// Fire (for status count sync)
				var args = new ProcessMonitorEventArgs(_activity, null, name, false);
				ExternalComponentCompletedHandler(null, args);
				// The handler's finally has just set the event synchronously; clearing it here
				// stops the next component's WaitOne from returning at once.
				_processWaitEvent.Reset();
			}
		}

		private void ExternalComponentCompletedHandler(object sender, ProcessMonitorEventArgs args)
		{
			try
			{
				if (args.IsCancelled)
				{
					_worker.CancelAsync();
				}

				var name = args.Data as string;
				if (!string.IsNullOrEmpty(name))
				{
					if (_worker.CancellationPending)
					{
						// Recording Interrupted makes a later run retry this component, per the
						// condition in ReadExternalComponent.
						_activity.SetComponentResult(name, CADverterResult.Interrupted);
					}
					else
					{
						if (!ServiceLocator.Cache.HasComponentFile(_activity.ID, name))
						{
							_activity.SetComponentResult(name, CADverterResult.NoEntities);
						}
						else
						{
							_activity.SetComponentResult(name, CADverterResult.Success);
						}
						ComponentProcessed.Invoke(this, new ComponentProcessedEventArgs(name));
					}
				}
			}
			catch (Exception ex)
			{
				ServiceLocator.Log.Exception("Component processing not completed", ex);
			}
			finally
			{
				_processWaitEvent.Set();
			}
		}

		/// <summary>
		/// Depth-first search from the root for the first object with the given name, skipping
		/// instances without a child; returns null when nothing matches.
		/// </summary>
		private PSOObject GetPSOForName(string name, PSOObject obj = null)
		{
			if (obj == null)
			{
				obj = _root;
			}

			if (obj.Name == name)
			{
				return obj;
			}

			foreach (var instance in obj.Children)
			{
                if(instance.Child != null)
                {
                    PSOObject found;
                    if ((found = GetPSOForName(name, instance.Child)) != null)
                    {
                        return found;
                    }
                }
			}
			return null;
		}

		#endregion
	}
}
