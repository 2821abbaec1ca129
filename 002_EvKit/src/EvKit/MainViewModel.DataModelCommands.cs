/*
 * Runs a macro, a list of dynamic command entries, on the main view model. GPIO and ADC
 * measurement is paused first. Entries run under macroExecutionLock, so two calls of this method
 * never run their macros at the same time. Each entry is routed by its cmd field to a handler, and
 * "ui" entries can wait, switch the board or change a register. A failing entry lets the user go
 * on or stop, and measurement resumes once the loop ends.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using EvKit.SensorInfrastructure.Interfaces;

namespace EvKit
{
    /// <summary>
    /// View model to keep tack of all entities on the main panel. 
    /// 
    /// </summary>
    public partial class MainViewModel : INotifyPropertyChanged, IDisposable
    {
        
        private void executeDataModelCommand(dynamic command)
        {
            var ct = tokenCancel2.Token;
            //Stop GPIO and ADC measurements to avoid interferences with commands
            startGPIOandADCmeasurement(false);
            // With a null command nothing below runs, so measurement is not resumed here.
            if (command != null)
            {
                lock (macroExecutionLock)
                {
                    try
                    {
                        macroExecutionStarted = false;
                        // Set for the whole run and cleared in the finally block.
                        MacroExecutionOngoing = true;
                        // Holds how long the previous entry's handler took, in ms. It starts at
                        // zero, so a first delay waits its full length.
                        double waitTimeSinceLastLoop = 0;

                        Stopwatch stopWatch = Stopwatch.StartNew();

                        foreach (dynamic o in (IEnumerable)command.obj_content)
                        {
                            try
                            {
                                // Checked only before each entry, so cancellation or a lost
                                // connection ends the macro between entries, not during a handler
                                // or a sleep. Measurement is still resumed after the loop.
                                if (ct.IsCancellationRequested || !IsConnected)
                                {
                                    break;
                                }

                                string macroCmd = o.cmd;

                                stopWatch.Restart();
                                switch (macroCmd)
                                {
                                    case "reg":
                                        handleMacroRegCommand(o);
                                        break;
                                    case "ui":
                                        if (o.delay != null)
                                        {
                                            stopWatch.Stop();
                                            // The stopwatch has run only since this entry began,
                                            // so the wait is shortened mainly by how long the
                                            // previous entry took.
                                            double elapsed = stopWatch.Elapsed.TotalMilliseconds + waitTimeSinceLastLoop;
                                            // The delay is in seconds. For example, delay 2 gives
                                            // 2000 ms, and if the previous reg entry took 300 ms
                                            // the thread sleeps about 1700 ms.
                                            int delayMs = o.delay * 1000;
                                            double remaining = delayMs - elapsed;
                                            if (remaining < 0)
                                            {
                                                // The previous entry already outlasted the delay.
                                                // Here continue skips the timing update at the end
                                                // of the loop, so waitTimeSinceLastLoop keeps its
                                                // old value for the next entry.
                                                continue;
                                            }
                                            int sleepMs = (int)remaining;
                                            Thread.Sleep(sleepMs);
                                            sendNotification("delay", sleepMs.ToString(), (string)o.comment);
                                            // The stopwatch was stopped before the sleep, so the
                                            // duration recorded below leaves the sleep out.
                                            break;
                                        }

                                        // A ui entry does only one thing: delay is chosen over
                                        // board, and board over register.
                                        if (o.board != null)
                                        {
                                            string b = (string)o.board;
                                            handleBoardConfigurationChange(b);
                                            break;
                                        }

                                        if (o.register != null)
                                        {
                                            handleRegisterChange(o);
                                        }
                                        break;
                                    case "gpio_out":
                                        handleMacroGpioOutCommand(o);
                                        break;
                                    case "msg":
                                        handleMacroMessageCommand(o);
                                        break;
                                    case "gpio":
                                        handleMacroGPIOCommand(o);
                                        break;
                                    default:
                                        SensorInfrastructure.Logger.LogHelper.Instance.PrintToAppErrorLog("Macro command not supported " + macroCmd, LogMsgType.ERROR);
                                        break;
                                }

                                // This entry's handler time is what the next ui delay subtracts.
                                stopWatch.Stop();
                                var ts_since_last_loop = stopWatch.Elapsed;
                                waitTimeSinceLastLoop = ts_since_last_loop.TotalMilliseconds;

                            }
                            catch (Exception exp)
                            {
                                // The exception skips the timing update, so waitTimeSinceLastLoop
                                // keeps the previous entry's value.
                                SensorInfrastructure.Logger.LogHelper.Instance.PrintToAppErrorLog($"Macro command failed on {o.cmd} command with exception {exp.Message}", LogMsgType.ERROR);

                                // Yes goes on with the next entry, and any other answer ends the
                                // loop. Either way, measurement is then resumed.
                                MessageBoxResult result = ShowSystemMessageBox("Command execution failed. Press Yes if you want to continue running the command or press No if you want to cancel the command", "Command execution failed", MessageBoxButton.YesNo, MessageBoxImage.Hand, MessageBoxResult.OK);
                                if (result == MessageBoxResult.Yes)
                                {
                                    continue;
                                }
                                else
                                {
                                    break;
                                }
                            }

                        }

                        startGPIOandADCmeasurement(true);

                    }

                    catch (Exception exp)
                    {
                        // An error outside a single entry, such as obj_content not being
                        // enumerable, leaves measurement paused because the resume call is
                        // skipped.
                        SensorInfrastructure.Logger.LogHelper.Instance.PrintToAppErrorLog($"ExecuteDataModel:: failed with exception {exp.Message}", LogMsgType.ERROR);
                    }
                    finally
                    {
                        MacroExecutionOngoing = false;
                    }

                }
            }
        }
    }
}
