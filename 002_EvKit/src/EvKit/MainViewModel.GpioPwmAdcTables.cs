/*
 * Rebuilds the GPIO, PWM and ADC tables of the main view model from the board configuration JSON.
 * SetGPIOPWMADCLines replaces the four lookup dictionaries and empties the four bound DTable
 * collections. It then reads the bus1 targets and sensor defaults and sorts each target's parts by
 * whether the target name contains "gpio" (split again on "out"), "pwm" or "adc". The visibility
 * flags follow from which dictionaries received entries. Each dictionary is then turned into
 * DynamicTableDataItem rows in its matching collection, in dictionary order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using Connection;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PWMTabViews;

namespace EvKit
{
    public partial class MainViewModel : INotifyPropertyChanged, IDisposable
    {
        private void SetGPIOPWMADCLines()
        {
            // New dictionaries on every call stop parts from an earlier configuration load from
            // lingering. Within one call, a part key repeated across targets of the same kind
            // makes Add throw.
            control = new Dictionary<string, GPIO>();
            status = new Dictionary<string, GPIO>();
            pwmcontrol = new Dictionary<string, PWM>();
            adcNodeDict = new Dictionary<string, ADCNode>();

            // Dispose of existing references before clearing collections
            DisposeDynamicDictionaryReferences(DTableDataControl);
            DisposeDynamicDictionaryReferences(DTableDataOuput);
            DisposeDynamicDictionaryReferences(DTablePWMControl);
            DisposeDynamicDictionaryReferences(DTableDataADC);

            DTableDataControl.Clear();
            DTableDataOuput.Clear();
            DTablePWMControl.Clear();
            DTableDataADC.Clear();

            // When targets is null, no parsing happens and the visibility flags keep their
            // previous values. The dictionaries stay empty, so no rows are added below.
            dynamic targets = ConnectionInterface.DataContext.ReadBoardConfigJSON("configuration.bus1.targets");
            dynamic sensor_defaults = ConnectionInterface.DataContext.ReadBoardConfigJSON("configuration.bus1.sensor_defaults");

            SensorDefaultsNode sensorDefaultsNode = null;
            if (sensor_defaults != null)
            {
                // The dynamic JSON is turned back into text so it can be deserialized into the
                // typed defaults node.
                sensorDefaultsNode = JsonConvert.DeserializeObject<SensorDefaultsNode>(sensor_defaults.ToString());
            }

            if (targets != null)
            {
                // Loop through the targets to find component names
                for (int i = 0; i < targets.Count; i++)
                {
                    // get the 'name' value of the target at index 'i'
                    string value = targets[i].name;

                    // If the component Value contains the word 'gpio' then do one thing
                    // If the component value contains the word 'pwm' then do another thing
                    // If the component value contains the word 'adc' then do another thing
                    if (value.Contains("gpio"))
                    {
                        // Each property of the target's parts object becomes one entry. The
                        // property name is the dictionary key and its value is deserialized as the
                        // part.
                        JObject targetJObject = JObject.Parse(targets[i].parts.ToString());

                        foreach (var kvp in targetJObject)
                        {
                            // This tests the target name, not the part, so all parts of one target
                            // go to the same dictionary. For example, "gpio_out" fills control and
                            // "gpio_in" fills status. The test is case-sensitive, and because
                            // "gpio" is checked before "pwm" and "adc", a name containing several
                            // of these words is treated as GPIO.
                            if (value.Contains("out"))
                            {
                                GPIO gpioControl = JsonConvert.DeserializeObject<GPIO>(kvp.Value.ToString());
                                control.Add(kvp.Key, gpioControl);
                            }
                            else
                            {
                                GPIO gpioStatus = JsonConvert.DeserializeObject<GPIO>(kvp.Value.ToString());
                                status.Add(kvp.Key, gpioStatus);
                            }
                        }
                    }
                    else if (value.Contains("pwm"))
                    {
                        JObject targetJObject = JObject.Parse(targets[i].parts.ToString());
                        foreach (var kvp in targetJObject)
                        {
                            PWM pwmControl = JsonConvert.DeserializeObject<PWM>(kvp.Value.ToString());
                            pwmcontrol.Add(kvp.Key, pwmControl);
                        }
                    }
                    else if (value.Contains("adc"))
                    {
                        JObject targetJObject = JObject.Parse(targets[i].parts.ToString());
                        // The whole target, not just its parts, is read as a base node. Sensor
                        // defaults are merged into it first and it is then merged into every part.
                        // This order lets default values reach each ADC part through the target.
                        BaseBus1Node baseNode = JsonConvert.DeserializeObject<BaseBus1Node>(targets[i].ToString());

                        // We need to check the sensorDefaultsNode and see if the ADCNodes have any properties that are null
                        // We set the values for the null properties based on the sensorDefaultsNode
                        if (sensorDefaultsNode != null)
                        {
                            ConnectionInterface.TakePropertyValuesFromBaseClass(sensorDefaultsNode, baseNode);
                        }

                        foreach (var kvp in targetJObject)
                        {
                            ADCNode adcNodes = JsonConvert.DeserializeObject<ADCNode>(kvp.Value.ToString());
                            ConnectionInterface.TakePropertyValuesFromBaseClass(baseNode, adcNodes);
                            adcNodeDict.Add(kvp.Key, adcNodes);
                        }
                    }
                }

                // These flags are only updated when targets were read.
                IsADCVisible = (adcNodeDict.Count > 0);
                GPIOViewIsVisible = (control.Count > 0);
                IsStatusVisisble = (status.Count > 0);
                IsPWMControlVisible = (pwmcontrol.Count > 0);
            }

            // Each running index counts the rows added so far, so it equals the position of the
            // next row in its collection.
            int controlIndex = 0;
            int statusIndex = 0;
            int pwmControlIndex = 0;
            int adcIndex = 0;

            Dictionary<string, int> controlButtonIndexes = new Dictionary<string, int>();
            Dictionary<string, int> statusButtonIndexes = new Dictionary<string, int>();
            Dictionary<string, int> pwmControlButtonIndexes = new Dictionary<string, int>();
            Dictionary<string, int> adcButtonIndexes = new Dictionary<string, int>();

            foreach (var item in control)
            {
                // This records which row a part key landed in. For example, the second control
                // entry maps to 1, matching its position in DTableDataControl.
                controlButtonIndexes.Add(item.Key, controlIndex);

                // IsPullup is true only for an exact match of the drive string. Any other value,
                // including a missing drive, gives false.
                DynamicTableDataItem Item = new DynamicTableDataItem(this)
                {
                    ControlButtonContent = item.Value.name,
                    IsPullup = (item.Value.drive == "EVKIT_GPIO_PIN_DRIVEHIGH"),
                    doc = item.Value.doc,
                    GPIO1 = item.Value.gpio1
                };
                DTableDataControl.Add(Item);
                controlIndex++;
            }

            foreach (var item in status)
            {
                statusButtonIndexes.Add(item.Key, statusIndex);
                // Status parts show as toggle buttons rather than control buttons and carry only
                // name, doc and pin.
                DynamicTableDataItem Item = new DynamicTableDataItem(this)
                {
                    ToggleButtonContent = item.Value.name,
                    doc = item.Value.doc,
                    GPIO1 = item.Value.gpio1
                };
                DTableDataOuput.Add(Item);
                statusIndex++;
            }

            foreach (var item in pwmcontrol)
            {
                pwmControlButtonIndexes.Add(item.Key, pwmControlIndex);

                // The PWM name fills both the button text and pwmName. Frequency, duty and
                // polarity are copied into the row for the PWM view.
                DynamicTableDataItem Item = new DynamicTableDataItem(this)
                {
                    PWMControlButtonContent = item.Value.name,
                    doc = item.Value.doc,
                    pwmGPIO1 = item.Value.gpio1,
                    pwmName = item.Value.name,
                    pwm_freq = item.Value.pwm_freq,
                    pwm_duty = item.Value.pwm_duty,
                    polarity = item.Value.polarity
                };
                DTablePWMControl.Add(Item);

                pwmControlIndex++;
            }

            foreach (var item in adcNodeDict)
            {
                // ADC rows hold only the name and doc. The remaining merged ADC settings stay in
                // adcNodeDict.
                DynamicTableDataItem Item = new DynamicTableDataItem(this)
                {
                    ADCButtonContent = item.Value.Name,
                    doc = item.Value.Doc
                };
                DTableDataADC.Add(Item);
                adcIndex++;
            }

        }
    }
}
