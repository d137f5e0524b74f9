/*
 * Backs a setup screen where the user picks the load type, the default state, propeller and cover
 * options, the panel avionics and which seats or cargo slots are filled. It saves those choices to
 * an ini file under a Configurations folder and rewrites matching keys in the aircraft
 * configuration files of every install found in the registry. ActivateModule resets the controls
 * to defaults, then FSVersion fills path_to_sim from registry AppPath values, then
 * loadConfiguration replaces the defaults with the saved values. Saving writes the ini first and
 * then calls readwrite_aircraftcfg, which walks path_to_sim, so patching only reaches installs
 * found by an earlier FSVersion call. The page buttons swap which of four panels is visible and
 * play a short fade.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

#endregion

namespace DHC2
{
    /// <summary>
    ///     Interaction logic for module_dhc2.xaml
    /// </summary>
    public partial class Module_DHC2 : UserControl
    {
        /// <summary>
        /// Install root folders read from the registry by FSVersion and walked by
        /// readwrite_aircraftcfg. It starts empty, so until FSVersion has run a save writes the ini
        /// file but patches no aircraft files. FSVersion only appends to it.
        /// </summary>
        private List<string> path_to_sim = new List<string>();

        public Module_DHC2()
        {
            InitializeComponent();
            // ActivateModule does not change the page, so the Panel page is what shows until a nav
            // button is clicked.
            selectPage(SetupPage.Panel); // Starting page.
        }

        /// <summary>
        /// Returns a fixed identifier and reads no state.
        /// </summary>
        public string GetObjectName()
        {
            return "DHC2";
        }

        public string GetName()
        {
            return "de Havilland DHC-2 Beaver";
        }

        /// <summary>
        /// Each call builds a new image from a pack URI into this assembly's resources; nothing is
        /// cached.
        /// </summary>
        public BitmapImage GetImage()
        {
            return new BitmapImage(new Uri("pack://application:,,,/DHC2;component/UI/Thumbnail.png"));
        }


        /// <summary>
        /// The order matters. The controls are reset first, and loadConfiguration runs last so
        /// saved values replace these defaults. If the ini file is missing or unreadable, the
        /// defaults set here stay in place.
        /// </summary>
        public void ActivateModule()
        {
            //select the radiobutton
            PaxLoadRadio.IsChecked = true;
            ReadyToFlyRadio.IsChecked = true;
            SingleWxRadio.IsChecked = true;
            WxCheckBox.IsChecked = false;
            TwoBladePropCheckBox.IsChecked = false;
            RedsCheckBox.IsChecked = false;
            StopsCheckBox.IsChecked = false;
            ColdCoverCheckBox.IsChecked = false;
            PropCoverPointyRadio.IsChecked = true;
            // This must run before any save so that readwrite_aircraftcfg has install paths to
            // patch.
            FSVersion();
            loadConfiguration();

        }


        /// <summary>
        /// Shows exactly one of the four content panels and disables the nav button for the page
        /// now shown, so it cannot be clicked again while the other three stay enabled. Pages are
        /// Collapsed rather than Hidden so they take no layout space. A value outside the four enum
        /// members matches no case and leaves the controls as they were.
        /// </summary>
        private void selectPage(SetupPage page)
        {
            switch (page)
            {
                case SetupPage.Load:
                    StateButton.IsEnabled = true;
                    LoadButton.IsEnabled = false;
                    PanelButton.IsEnabled = true;
                    OptionsButton.IsEnabled = true;
                    StatePanel.Visibility = Visibility.Collapsed;
                    LoadTypePanel.Visibility = Visibility.Visible;
                    EnginePanel.Visibility = Visibility.Collapsed;
                    OptionsPanel.Visibility = Visibility.Collapsed;
                    break;
                case SetupPage.Panel:
                    StateButton.IsEnabled = true;
                    LoadButton.IsEnabled = true;
                    PanelButton.IsEnabled = false;
                    OptionsButton.IsEnabled = true;
                    StatePanel.Visibility = Visibility.Collapsed;
                    LoadTypePanel.Visibility = Visibility.Collapsed;
                    EnginePanel.Visibility = Visibility.Visible;
                    OptionsPanel.Visibility = Visibility.Collapsed;
                    break;
                case SetupPage.State:
                    StateButton.IsEnabled = false;
                    LoadButton.IsEnabled = true;
                    PanelButton.IsEnabled = true;
                    OptionsButton.IsEnabled = true;
                    StatePanel.Visibility = Visibility.Visible;
                    LoadTypePanel.Visibility = Visibility.Collapsed;
                    EnginePanel.Visibility = Visibility.Collapsed;
                    OptionsPanel.Visibility = Visibility.Collapsed;
                    break;
                case SetupPage.Options:
                    StateButton.IsEnabled = true;
                    LoadButton.IsEnabled = true;
                    PanelButton.IsEnabled = true;
                    OptionsButton.IsEnabled = false;
                    StatePanel.Visibility = Visibility.Collapsed;
                    LoadTypePanel.Visibility = Visibility.Collapsed;
                    EnginePanel.Visibility = Visibility.Collapsed;
                    OptionsPanel.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Fades FadeTarget's opacity from 0 to 1 over 0.1 seconds. A new Storyboard is built and
        /// started on each call, so content that selectPage has just swapped in appears to blink
        /// into view.
        /// </summary>
        private void animateContentGridVisibility()
        {
            var fadeIn = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = TimeSpan.FromSeconds(0.1)
            };
            Storyboard.SetTarget(fadeIn, FadeTarget);
            Storyboard.SetTargetProperty(fadeIn, new PropertyPath(UIElement.OpacityProperty));
            var storyboard = new Storyboard();
            storyboard.Children.Add(fadeIn);
            storyboard.Begin();
        }

        /// <summary>
        /// Click handlers switch the panels first and then fade, so the fade applies to the page
        /// that has just become visible.
        /// </summary>
        private void switchToStatePage(object sender, RoutedEventArgs e)
        {
            selectPage(SetupPage.State);
            animateContentGridVisibility();
        }

        private void switchToLoadPage(object sender, RoutedEventArgs e)
        {
            selectPage(SetupPage.Load);
            animateContentGridVisibility();
        }

        private void switchToPanelPage(object sender, RoutedEventArgs e)
        {
            selectPage(SetupPage.Panel);
            animateContentGridVisibility();
        }

        private void switchToOptionsPage(object sender, RoutedEventArgs e)
        {
            selectPage(SetupPage.Options);
            animateContentGridVisibility();
        }

        /// <summary>
        /// Maps the weather radar checkbox and the avionics radio buttons to the panel name that is
        /// written both to the ini file and to each Aircraft.cfg. The checkbox picks which set of
        /// names is used, and within a set the first checked radio, in the order tested, wins.
        /// Example: with WxCheckBox unchecked and Gtn750Radio checked the result is GTN750; with
        /// the same radio and the box checked it is GNS750_WX.
        /// </summary>
        private string selectedPanelName()
        {
            // Only an explicit false takes this branch; a null checkbox state falls through to the
            // weather set below.
            if (WxCheckBox.IsChecked == false)
            {
                // SingleWxRadio is not tested in this set. With weather off and that radio
                // checked, no branch matches and the method falls through to the empty result.
                if (Mv530Radio.IsChecked == true)
                {
                    return "mv530_430";
                }
                else if (Gtn650x2Radio.IsChecked == true)
                {
                    return "GTN650x2";
                }
                else if (Gtn750Radio.IsChecked == true)
                {
                    return "GTN750";
                }
                else if (Gtn750650Radio.IsChecked == true)
                {
                    return "GTN750_650";
                }
                else if (Mindstar530Radio.IsChecked == true)
                {
                    return "Mindstar530";
                }
                else if (Rxp530Radio.IsChecked == true)
                {
                    return "rxp530_430";
                }
            }
            else
            {
                // SingleWxRadio is tested first here, so it takes precedence over the other radios
                // when weather is on.
                if (SingleWxRadio.IsChecked == true)
                {
                    return "single_wx";
                }
                else if (Gtn750Radio.IsChecked == true)
                {
                    return "GNS750_WX";
                }
                else if (Mv530Radio.IsChecked == true)
                {
                    return "mv530_430_wx";
                }
                else if (Gtn650x2Radio.IsChecked == true)
                {
                    return "GTN650x2_WX";
                }
                else if (Gtn750650Radio.IsChecked == true)
                {
                    return "GTN750_650_WX";
                }
                else if (Mindstar530Radio.IsChecked == true)
                {
                    return "Mindstar530_WX";
                }
                else if (Rxp530Radio.IsChecked == true)
                {
                    return "rxp530_430_WX";
                }
            }

            // Reached when no tested radio is checked. The empty name is written as panel= and
            // loadConfiguration's default case turns it back into SingleWxRadio checked with
            // weather off.
            return "";
        }

        /// <summary>
        /// Switches the load picture between the passenger seats and the cargo slots. Everything is
        /// hidden first and then one set is made visible, so exactly one set shows afterwards. The
        /// panels are Collapsed, while the backdrops and images are Hidden and keep their layout
        /// space.
        /// </summary>
        private void showPanelBuilder(bool showPassengerPanelBuilder)
        {
            PassengerPanel.Visibility = Visibility.Collapsed;
            PaxBackdrop.Visibility = Visibility.Hidden;
            PaxSeatImageA.Visibility = Visibility.Hidden;
            PaxSeatImageB.Visibility = Visibility.Hidden;
            PaxSeatImageC.Visibility = Visibility.Hidden;
            PaxSeatImageD.Visibility = Visibility.Hidden;
            PaxSeatImageE.Visibility = Visibility.Hidden;
            CargoPanel.Visibility = Visibility.Collapsed;
            CargoBackdrop.Visibility = Visibility.Hidden;
            CargoImageA.Visibility = Visibility.Hidden;
            CargoImageB.Visibility = Visibility.Hidden;
            CargoImageC.Visibility = Visibility.Hidden;
            CargoImageD.Visibility = Visibility.Hidden;
            if (showPassengerPanelBuilder)
            {
                PassengerPanel.Visibility = Visibility.Visible;
                PaxBackdrop.Visibility = Visibility.Visible;
                PaxSeatImageA.Visibility = Visibility.Visible;
                PaxSeatImageB.Visibility = Visibility.Visible;
                PaxSeatImageC.Visibility = Visibility.Visible;
                PaxSeatImageD.Visibility = Visibility.Visible;
                PaxSeatImageE.Visibility = Visibility.Visible;
            }
            else
            {
                CargoPanel.Visibility = Visibility.Visible;
                CargoBackdrop.Visibility = Visibility.Visible;
                CargoImageA.Visibility = Visibility.Visible;
                CargoImageB.Visibility = Visibility.Visible;
                CargoImageC.Visibility = Visibility.Visible;
                CargoImageD.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Writes the current choices as key=value lines to Configurations\DHC2.ini, replacing any
        /// earlier file, and then patches the installed aircraft files. If creating the folder or
        /// writing the ini throws, the exception text is shown in a message box and false is
        /// returned. Errors while patching aircraft files are absorbed inside readwrite_aircraftcfg
        /// and never reach this catch.
        /// </summary>
        private bool saveConfiguration()
        {
            try
            {
                // The relative path resolves against the process's current directory, so the same
                // directory must be current when loadConfiguration runs.
                var folder = @"Configurations";
                if (Directory.Exists(folder) == false)
                {
                    Directory.CreateDirectory(folder);
                }


                // The StreamWriter overwrites the file. Disposing it at the end of the using block
                // flushes the text before the aircraft files are patched.
                using (var outputFile = new StreamWriter(folder + "\\DHC2.ini"))
                {
                    // Any state other than Cargo checked, including neither radio being checked,
                    // is saved as pax.
                    if (CargoLoadRadio.IsChecked == true)
                    {
                        outputFile.WriteLine("load_type=cargo");
                    }
                    else
                    {
                        outputFile.WriteLine("load_type=pax");
                    }

                    // Ready to fly is the fallback when neither of the other state radios is
                    // checked, which matches the fallback loadConfiguration uses.
                    if (ReadyToStartRadio.IsChecked == true)
                    {
                        outputFile.WriteLine("default_state=ready_to_start");
                    }
                    else if (ColdAndDarkRadio.IsChecked == true)
                    {
                        outputFile.WriteLine("default_state=cold_and_dark");
                    }
                    else
                    {
                        outputFile.WriteLine("default_state=ready_to_fly");
                    }

                    // bool?.ToString gives "True" or "False", and an empty value when the state is
                    // null. This is the exact text loadConfiguration compares against.
                    outputFile.WriteLine("wxr=" + WxCheckBox.IsChecked);
                    outputFile.WriteLine("two_blade_propeller=" + TwoBladePropCheckBox.IsChecked);
                    outputFile.WriteLine("reds=" + RedsCheckBox.IsChecked);
                    // Pointy is the fallback when neither None nor Rounded is checked, and
                    // loadConfiguration falls back to pointy the same way.
                    if (PropCoverNoneRadio.IsChecked == true)
                    {
                        outputFile.WriteLine("prop_cover=none");
                    }
                    else if (PropCoverRoundedRadio.IsChecked == true)
                    {
                        outputFile.WriteLine("prop_cover=rounded");
                    }
                    else
                        outputFile.WriteLine("prop_cover=pointy");

                    outputFile.WriteLine("cold_cover=" + ColdCoverCheckBox.IsChecked);
                    outputFile.WriteLine("winter_muffler=" + WinterMufflerCheckBox.IsChecked);
                    outputFile.WriteLine("stops=" + StopsCheckBox.IsChecked);
                    // panel is written after wxr, and on load the panel case also sets WxCheckBox,
                    // so the weather setting implied by the panel name wins over the wxr line.
                    outputFile.WriteLine("panel=" + selectedPanelName());
                    outputFile.WriteLine("pax_a=" + PaxSeatA.IsChecked);
                    outputFile.WriteLine("pax_b=" + PaxSeatB.IsChecked);
                    outputFile.WriteLine("pax_c=" + PaxSeatC.IsChecked);
                    outputFile.WriteLine("pax_d=" + PaxSeatD.IsChecked);
                    outputFile.WriteLine("pax_e=" + PaxSeatE.IsChecked);
                    outputFile.WriteLine("cargo_a=" + CargoA.IsChecked);
                    outputFile.WriteLine("cargo_b=" + CargoB.IsChecked);
                    outputFile.WriteLine("cargo_c=" + CargoC.IsChecked);
                    outputFile.WriteLine("cargo_d=" + CargoD.IsChecked);
                }
                // Runs only once the ini has been written; if writing the ini throws, no aircraft
                // file is touched.
                readwrite_aircraftcfg();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was an error saving the settings file.\r\n\r\nException text:\r\n" + ex,
                    "I/O Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Reads Configurations\DHC2.ini from the current directory and sets controls from each
        /// recognised key, ignoring any other key. Lines are handled in file order, so a later
        /// duplicate key overrides an earlier one. A missing or unreadable file throws, the
        /// exception is swallowed, and false is returned with the controls left as ActivateModule
        /// set them.
        /// </summary>
        private bool loadConfiguration()
        {
            try
            {
                var file = @"Configurations\DHC2.ini";
                var lines = File.ReadAllLines(file);
                foreach (var line in lines)
                {
                    // A line with no '=' gives one part, and a value that contains '=' gives three
                    // or more; both are skipped. Keys and values are compared exactly, so extra
                    // spaces or a different letter case leave a line unmatched.
                    var keyValue = line.Split('=');
                    if (2 != keyValue.Length)
                    {
                        continue;
                    }

                    switch (keyValue[0])
                    {
                        // Only the exact text True, as written by bool?.ToString, checks a box;
                        // False, an empty value or any other text clears it.
                        case "pax_a":
                            PaxSeatA.IsChecked = keyValue[1] == "True";
                            break;
                        case "pax_b":
                            PaxSeatB.IsChecked = keyValue[1] == "True";
                            break;
                        case "pax_c":
                            PaxSeatC.IsChecked = keyValue[1] == "True";
                            break;
                        case "pax_d":
                            PaxSeatD.IsChecked = keyValue[1] == "True";
                            break;
                        case "pax_e":
                            PaxSeatE.IsChecked = keyValue[1] == "True";
                            break;

                        case "cargo_a":
                            CargoA.IsChecked = keyValue[1] == "True";
                            break;
                        case "cargo_b":
                            CargoB.IsChecked = keyValue[1] == "True";
                            break;
                        case "cargo_c":
                            CargoC.IsChecked = keyValue[1] == "True";
                            break;
                        case "cargo_d":
                            CargoD.IsChecked = keyValue[1] == "True";
                            break;

                        // Any value other than cargo selects passengers, mirroring the fallback in
                        // saveConfiguration.
                        case "load_type":
                            if (keyValue[1] == "cargo")
                                CargoLoadRadio.IsChecked = true;
                            else
                                PaxLoadRadio.IsChecked = true;
                            break;

                        // Unknown values fall back to ready to fly.
                        case "default_state":
                            if (keyValue[1] == "ready_to_start")
                                ReadyToStartRadio.IsChecked = true;
                            else if (keyValue[1] == "cold_and_dark")
                                ColdAndDarkRadio.IsChecked = true;
                            else
                                ReadyToFlyRadio.IsChecked = true;
                            break;

                        case "wxr":
                            WxCheckBox.IsChecked = keyValue[1] == "True";
                            break;

                        case "two_blade_propeller":
                            TwoBladePropCheckBox.IsChecked = keyValue[1] == "True";
                            break;

                        case "reds":
                            RedsCheckBox.IsChecked = keyValue[1] == "True";
                            break;

                        // Unknown values select the pointy cover.
                        case "prop_cover":
                            if (keyValue[1] == "none")
                                PropCoverNoneRadio.IsChecked = true;
                            else if (keyValue[1] == "rounded")
                                PropCoverRoundedRadio.IsChecked = true;
                            else
                                PropCoverPointyRadio.IsChecked = true;
                            break;
                        case "cold_cover":
                            ColdCoverCheckBox.IsChecked = keyValue[1] == "True";
                            break;
                        case "winter_muffler":
                            WinterMufflerCheckBox.IsChecked = keyValue[1] == "True";
                            break;
                        case "stops":
                            StopsCheckBox.IsChecked = keyValue[1] == "True";
                            break;
                        // Each panel name sets both its radio and WxCheckBox, which reverses
                        // selectedPanelName. Example: GTN750_650_WX checks Gtn750650Radio and the
                        // weather box, so saving again produces GTN750_650_WX. In a file written
                        // by saveConfiguration this line comes after wxr, so it decides the final
                        // weather setting.
                        case "panel":
                            switch (keyValue[1])
                            {
                                case "mv530_430":
                                    Mv530Radio.IsChecked = true;
                                    WxCheckBox.IsChecked = false;
                                    break;
                                case "GTN650x2":
                                    Gtn650x2Radio.IsChecked = true;
                                    WxCheckBox.IsChecked = false;
                                    break;
                                case "GTN750":
                                    WxCheckBox.IsChecked = false;
                                    Gtn750Radio.IsChecked = true;
                                    break;
                                // GNS750_WX pairs with Gtn750Radio because selectedPanelName
                                // returns that name for this radio when weather is on.
                                case "GNS750_WX":
                                    WxCheckBox.IsChecked = true;
                                    Gtn750Radio.IsChecked = true;
                                    break;
                                case "GTN750_650":
                                    Gtn750650Radio.IsChecked = true;
                                    WxCheckBox.IsChecked = false;
                                    break;
                                case "Mindstar530":
                                    Mindstar530Radio.IsChecked = true;
                                    WxCheckBox.IsChecked = false;
                                    break;
                                case "rxp530_430":
                                    Rxp530Radio.IsChecked = true;
                                    WxCheckBox.IsChecked = false;
                                    break;
                                case "mv530_430_wx":
                                    Mv530Radio.IsChecked = true;
                                    WxCheckBox.IsChecked = true;
                                    break;
                                case "GTN650x2_WX":
                                    Gtn650x2Radio.IsChecked = true;
                                    WxCheckBox.IsChecked = true;
                                    break;
                                case "GTN750_650_WX":
                                    Gtn750650Radio.IsChecked = true;
                                    WxCheckBox.IsChecked = true;
                                    break;
                                case "Mindstar530_WX":
                                    Mindstar530Radio.IsChecked = true;
                                    WxCheckBox.IsChecked = true;
                                    break;
                                case "rxp530_430_WX":
                                    Rxp530Radio.IsChecked = true;
                                    WxCheckBox.IsChecked = true;
                                    break;
                                case "single_wx":
                                    SingleWxRadio.IsChecked = true;
                                    WxCheckBox.IsChecked = true;
                                    break;
                                // Any unrecognised value, including the empty name written when no
                                // radio matched, falls back to SingleWxRadio with weather off.
                                default:
                                    SingleWxRadio.IsChecked = true;
                                    WxCheckBox.IsChecked = false;
                                    break;
                            }

                            break;
                    }
                }

                // Returns true once the file has been read, even if no line matched a known key.
                return true;
            }
            catch
            {
                // ignored
            }
            return false;
        }

        private void saveConfiguration_Click(object sender, RoutedEventArgs e)
        {
            // The result is not used here; saveConfiguration has already shown any ini error in a
            // message box.
            saveConfiguration();
        }

        private void showPassengerPanelBuilder(object sender, RoutedEventArgs e)
        {
            // True shows the passenger seats and false shows the cargo slots.
            showPanelBuilder(true);
        }

        private void showCargoPanelBuilder(object sender, RoutedEventArgs e)
        {
            showPanelBuilder(false);
        }

        /// <summary>
        /// Refreshes the five passenger seat pictures and the four cargo slot pictures from their
        /// checkboxes. Each Image's Tag remembers whether it currently shows the full or the empty
        /// picture, so a new BitmapImage is created only when the state changed. A null Tag on the
        /// first call forces a load.
        /// </summary>
        private void updatePaxImage()
        {
            if (PaxSeatA.IsChecked == true)
            {
                // Tag holds full or empty as a string, and comparing its text avoids reloading the
                // same picture on every click.
                if (PaxSeatImageA.Tag == null || PaxSeatImageA.Tag.ToString() != "full")
                {
                    PaxSeatImageA.Source = new BitmapImage(new Uri("pack://application:,,,/DHC2;component/UI/img_module_dhc2_passenger_a_on.png"));
                    PaxSeatImageA.Tag = "full";
                }
            }
            else
            {
                if (PaxSeatImageA.Tag == null || PaxSeatImageA.Tag.ToString() != "empty")
                {
                    PaxSeatImageA.Source = new BitmapImage(new Uri("pack://application:,,,/DHC2;component/UI/img_module_dhc2_passenger_a_off.png"));
                    PaxSeatImageA.Tag = "empty";
                }
            }

            if (PaxSeatB.IsChecked == true)
            {
                if (PaxSeatImageB.Tag == null || PaxSeatImageB.Tag.ToString() != "full")
                {
                    PaxSeatImageB.Source = new BitmapImage(new Uri("pack://application:,,,/DHC2;component/UI/img_module_dhc2_passenger_b_on.png"));
                    PaxSeatImageB.Tag = "full";
                }
            }
            else
            {
                if (PaxSeatImageB.Tag == null || PaxSeatImageB.Tag.ToString() != "empty")
                {
                    PaxSeatImageB.Source = new BitmapImage(new Uri("pack://application:,,,/DHC2;component/UI/img_module_dhc2_passenger_b_off.png"));
                    PaxSeatImageB.Tag = "empty";
                }
            }

            if (PaxSeatC.IsChecked == true)
            {
                if (PaxSeatImageC.Tag == null || PaxSeatImageC.Tag.ToString() != "full")
                {
                    PaxSeatImageC.Source = new BitmapImage(new Uri("pack://application:,,,/DHC2;component/UI/img_module_dhc2_passenger_c_on.png"));
                    PaxSeatImageC.Tag = "full";
                }
            }
            else
            {
                if (PaxSeatImageC.Tag == null || PaxSeatImageC.Tag.ToString() != "empty")
                {
                    PaxSeatImageC.Source = new BitmapImage(new Uri("pack://application:,,,/DHC2;component/UI/img_module_dhc2_passenger_c_off.png"));
                    PaxSeatImageC.Tag = "empty";
                }
            }

            if (PaxSeatD.IsChecked == true)
            {
                if (PaxSeatImageD.Tag == null || PaxSeatImageD.Tag.ToString() != "full")
                {
                    PaxSeatImageD.Source = new BitmapImage(new Uri("pack://application:,,,/DHC2;component/UI/img_module_dhc2_passenger_d_on.png"));
                    PaxSeatImageD.Tag = "full";
                }
            }
            else
            {
                if (PaxSeatImageD.Tag == null || PaxSeatImageD.Tag.ToString() != "empty")
                {
                    PaxSeatImageD.Source = new BitmapImage(new Uri("pack://application:,,,/DHC2;component/UI/img_module_dhc2_passenger_d_off.png"));
                    PaxSeatImageD.Tag = "empty";
                }
            }

            if (PaxSeatE.IsChecked == true)
            {
                if (PaxSeatImageE.Tag == null || PaxSeatImageE.Tag.ToString() != "full")
                {
                    PaxSeatImageE.Source = new BitmapImage(new Uri("pack://application:,,,/DHC2;component/UI/img_module_dhc2_passenger_e_on.png"));
                    PaxSeatImageE.Tag = "full";
                }
            }
            else
            {
                if (PaxSeatImageE.Tag == null || PaxSeatImageE.Tag.ToString() != "empty")
                {
                    PaxSeatImageE.Source = new BitmapImage(new Uri("pack://application:,,,/DHC2;component/UI/img_module_dhc2_passenger_e_off.png"));
                    PaxSeatImageE.Tag = "empty";
                }
            }

            // Cargo slots use the same Tag scheme, so one call keeps both sets of pictures in step
            // with their boxes.
            if (CargoA.IsChecked == true)
            {
                if (CargoImageA.Tag == null || CargoImageA.Tag.ToString() != "full")
                {
                    CargoImageA.Source = new BitmapImage(new Uri("pack://application:,,,/DHC2;component/UI/img_module_dhc2_cargo_a_on.png"));
                    CargoImageA.Tag = "full";
                }
            }
            else
            {
                if (CargoImageA.Tag == null || CargoImageA.Tag.ToString() != "empty")
                {
                    CargoImageA.Source = new BitmapImage(new Uri("pack://application:,,,/DHC2;component/UI/img_module_dhc2_cargo_a_off.png"));
                    CargoImageA.Tag = "empty";
                }
            }

            if (CargoB.IsChecked == true)
            {
                if (CargoImageB.Tag == null || CargoImageB.Tag.ToString() != "full")
                {
                    CargoImageB.Source = new BitmapImage(new Uri("pack://application:,,,/DHC2;component/UI/img_module_dhc2_cargo_b_on.png"));
                    CargoImageB.Tag = "full";
                }
            }
            else
            {
                if (CargoImageB.Tag == null || CargoImageB.Tag.ToString() != "empty")
                {
                    CargoImageB.Source = new BitmapImage(new Uri("pack://application:,,,/DHC2;component/UI/img_module_dhc2_cargo_b_off.png"));
                    CargoImageB.Tag = "empty";
                }
            }

            if (CargoC.IsChecked == true)
            {
                if (CargoImageC.Tag == null || CargoImageC.Tag.ToString() != "full")
                {
                    CargoImageC.Source = new BitmapImage(new Uri("pack://application:,,,/DHC2;component/UI/img_module_dhc2_cargo_c_on.png"));
                    CargoImageC.Tag = "full";
                }
            }
            else
            {
                if (CargoImageC.Tag == null || CargoImageC.Tag.ToString() != "empty")
                {
                    CargoImageC.Source = new BitmapImage(new Uri("pack://application:,,,/DHC2;component/UI/img_module_dhc2_cargo_c_off.png"));
                    CargoImageC.Tag = "empty";
                }
            }

            if (CargoD.IsChecked == true)
            {
                if (CargoImageD.Tag == null || CargoImageD.Tag.ToString() != "full")
                {
                    CargoImageD.Source = new BitmapImage(new Uri("pack://application:,,,/DHC2;component/UI/img_module_dhc2_cargo_d_on.png"));
                    CargoImageD.Tag = "full";
                }
            }
            else
            {
                if (CargoImageD.Tag == null || CargoImageD.Tag.ToString() != "empty")
                {
                    CargoImageD.Source = new BitmapImage(new Uri("pack://application:,,,/DHC2;component/UI/img_module_dhc2_cargo_d_off.png"));
                    CargoImageD.Tag = "empty";
                }
            }
        }

        private void passenger_Click(object sender, RoutedEventArgs e)
        {
            // Redraws all nine pictures, not only the one whose box was clicked; unchanged ones
            // are skipped by the Tag check.
            updatePaxImage();
        }

        /// <summary>
        /// Typed wrapper over Registry.GetValue that takes a full key path starting with a root
        /// name such as HKEY_CURRENT_USER. Registry.GetValue returns null when the key itself does
        /// not exist and defaultValue when only the value is missing. The cast to T then throws if
        /// the result is null for a value type or is of another type, which is why every call in
        /// this class sits inside a try.
        /// </summary>
        public static T GetValue<T>(string registryKeyPath, string valueName, T defaultValue = default(T))
        {
            return (T)Registry.GetValue(registryKeyPath, valueName, defaultValue);
        }

        /// <summary>
        /// Collects install root folders from HKEY_CURRENT_USER AppPath values into path_to_sim. A
        /// Co-Existence flag decides which keys are read. When the flag is absent, the plain key is
        /// read once. When it is 1, both the plain key and the co-existence key are read. For any
        /// other number, only the plain key is read, by the second block. Each lookup has its own
        /// catch, so one failure does not stop the later ones.
        /// </summary>
        public void FSVersion()
        {
            bool isSteamEdition = false;
            bool hasRegistryKey = false;

            // Check for the Steam Edition co-existence flag
            try
            {
                // -1 is the default passed for a missing value, so it marks an absent flag rather
                // than a stored number.
                int steamEditionFlag = GetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Microsoft Games\\Flight Simulator - Steam Edition", "Co-Existence", -1);
                if (steamEditionFlag != -1)
                {
                    hasRegistryKey = true;
                    if (steamEditionFlag == 1)
                    {
                        isSteamEdition = true;
                    }
                }
            }
            catch (Exception)
            {
                // Ignored: Registry key might not exist or error occurred
            }

            // Check for the standard Flight Simulator install
            if (isSteamEdition || !hasRegistryKey)
            {
                // Example: flag 0 gives hasRegistryKey true and isSteamEdition false. This block
                // is then skipped and the same plain AppPath is read by the else-if branch below,
                // so it is still added once.
                try
                {
                    var path = GetValue<string>(@"HKEY_CURRENT_USER\Software\Microsoft\Microsoft Games\Flight Simulator\10.0", "AppPath", null);
                    if (path != null)
                    {
                        // The stored value can contain NUL characters, which are removed before
                        // the path is kept.
                        path = path.Replace("\0", "");
                        path_to_sim.Add(path);
                    }
                }
                catch (Exception)
                {
                    // Ignored: Could not find the standard install
                }
            }

            // Check for the Steam Edition install
            try
            {
                string steamEditionPath = null;
                if (isSteamEdition)
                {
                    steamEditionPath = GetValue<string>(@"HKEY_CURRENT_USER\Software\Microsoft\Microsoft Games\Flight Simulator - Steam Edition\10.0", "AppPath", null);
                }
                else if (hasRegistryKey)
                {
                    steamEditionPath = GetValue<string>(@"HKEY_CURRENT_USER\Software\Microsoft\Microsoft Games\Flight Simulator\10.0", "AppPath", null);
                }

                if (steamEditionPath != null)
                {
                    steamEditionPath = steamEditionPath.Replace("\0", "");
                    path_to_sim.Add(steamEditionPath);
                }
            }
            catch (Exception)
            {
                // Ignored: Could not find the Steam Edition install
            }
            

            // Check for Lockheed Martin Prepar3D
            try
            {
                // The remaining lookups do not depend on the flag. Every path found is appended,
                // so all of those installs are patched on the next save.
                var path = GetValue<string>(@"HKEY_CURRENT_USER\Software\LockheedMartin\Prepar3D", "AppPath", null);
                if (path != null)
                {
                    path = path.Replace("\0", "");
                    path_to_sim.Add(path);
                }
            }
            catch (Exception)
            {
                // Ignored: Could not find L-M P3D
            }

            // Check for Lockheed Martin Prepar3D 2.x
            try
            {
                var path = GetValue<string>(@"HKEY_CURRENT_USER\Software\Lockheed Martin\Prepar3D v2", "AppPath", null);
                if (path != null)
                {
                    path = path.Replace("\0", "");
                    path_to_sim.Add(path);
                }
            }
            catch (Exception)
            {
                // Ignored: Could not find L-M P3D 2.x
            }

            // Check for Lockheed Martin Prepar3D 3.x
            try
            {
                var path = GetValue<string>(@"HKEY_CURRENT_USER\Software\Lockheed Martin\Prepar3D v3", "AppPath", null);
                if (path != null)
                {
                    path = path.Replace("\0", "");
                    path_to_sim.Add(path);
                }
            }
            catch (Exception)
            {
                // Ignored: Could not find L-M P3D 3.x
            }

            // Check for Lockheed Martin Prepar3D 4.x
            try
            {
                var path = GetValue<string>(@"HKEY_CURRENT_USER\Software\Lockheed Martin\Prepar3D v4", "AppPath", null);
                if (path != null)
                {
                    path = path.Replace("\0", "");
                    path_to_sim.Add(path);
                }
            }
            catch (Exception)
            {
                // Ignored: Could not find L-M P3D 4.x
            }
        }

        /// <summary>
        /// Patches the sound, panel and model lines in Aircraft.cfg for each listed variant folder
        /// under each install path in path_to_sim. Before rewriting a file, its current contents
        /// are written to Aircraft_backup.cfg beside it, so the backup holds the state from just
        /// before the latest save. Only those three exact keys are replaced. Every other line,
        /// including any that does not split into one key and one value, is written back unchanged.
        /// </summary>
        public bool readwrite_aircraftcfg()
        {
            // lineIndex is the index of the current line in lines, so a matched key can be
            // replaced in place.
            var lineIndex = 0;
            foreach (var path in path_to_sim)
            {
                try
                {
                    // Variant folder paths relative to an install root. Each ends in a backslash
                    // because the file names are appended below by plain concatenation.
                    var variantFolders = new[]
                    {
                        "SimObjects\\Airplanes\\DHC-2 Beaver Pelleno\\",
                        "SimObjects\\Airplanes\\DHC-2 Beaver Pelleno Tundra\\",
                        "SimObjects\\Airplanes\\DHC-2 Beaver Pelleno Skis\\",
                        "SimObjects\\Airplanes\\DHC-2 Beaver Pelleno Floats\\",
                        "SimObjects\\Airplanes\\DHC-2 Beaver Pelleno Cropduster\\",
                        "SimObjects\\Airplanes\\DHC-2 Beaver Pelleno Skis STOL\\",
                        "SimObjects\\Airplanes\\DHC-2 Beaver Pelleno STOL\\",
                        "SimObjects\\Airplanes\\DHC-2 Beaver Pelleno Straight Floats\\",
                        "SimObjects\\Airplanes\\DHC-2 Beaver Pelleno Straight Floats STOL\\",
                        "SimObjects\\Airplanes\\DHC-2 Beaver Pelleno Tundra STOL\\"
                    };
                    foreach (var aircraft in variantFolders)
                    {
                        // Reset for each variant so the index starts at the first line of each
                        // file.
                        lineIndex = 0;
                        var variantFolder = Path.Combine(path, aircraft);
                        var file = variantFolder + @"Aircraft.cfg";
                        // A variant folder that is not installed is skipped, and the remaining
                        // variants of this install are still patched.
                        if (Directory.Exists(variantFolder))
                        {
                            // If the folder exists but holds no Aircraft.cfg, this throws. The
                            // catch below then abandons the remaining variants of this install
                            // path, and the outer loop moves on to the next install path.
                            var lines = File.ReadAllLines(file);
                            File.WriteAllLines(variantFolder + @"Aircraft_backup.cfg", lines);
                            foreach (var line in lines)
                            {
                                var keyValue = line.Split('=');
                                if (2 != keyValue.Length)
                                {
                                    // Skipped lines still advance the index so it stays aligned
                                    // with lines.
                                    lineIndex = lineIndex + 1;
                                    continue;
                                }

                                switch (keyValue[0])
                                {
                                    // With the two-blade box checked, any existing sound line
                                    // becomes sound=1; with it unchecked, the line becomes sound=
                                    // with an empty value.
                                    case "sound":
                                        if (TwoBladePropCheckBox.IsChecked == true)
                                        {
                                            lines[lineIndex] = "sound=1";
                                        }
                                        else
                                        {
                                            lines[lineIndex] = "sound=";
                                        }

                                        break;
                                    case "panel":
                                        // Writes the same name that is saved in the ini, so the
                                        // aircraft file and the saved settings agree; an empty
                                        // name gives panel= with no value.
                                        lines[lineIndex] = "panel=" + selectedPanelName();
                               
                                        break;
                                    case "model":
                                        // A cargo load writes model=1; passengers give an empty
                                        // model value.
                                        if (CargoLoadRadio.IsChecked == true)
                                        {
                                            lines[lineIndex] = "model=1";
                                        }
                                        else
                                        {
                                            lines[lineIndex] = "model=";
                                        }

                                        break;
                                }

                                lineIndex = lineIndex + 1;
                            }

                            // Assigning into lines during the foreach is allowed because it
                            // replaces array elements without changing the array itself. The whole
                            // file is rewritten at once after the scan.
                            File.WriteAllLines(file, lines);
                        }
                    }
                }
                catch
                {
                    // ignored
                } 
            }      
            return false;
        }

        /// <summary>
        /// Keeps the None prop cover available only while the two-blade option is checked. When the
        /// box is cleared with None selected, Pointy is selected first and None is then disabled,
        /// so no disabled choice is left selected.
        /// </summary>
        private void TwoBlade_Click(object sender, RoutedEventArgs e)
        {
            if (TwoBladePropCheckBox.IsChecked == true)
            {
                PropCoverNoneRadio.IsEnabled = true;
            }
            else
            {
                if (PropCoverNoneRadio.IsChecked == true)
                {
                    PropCoverPointyRadio.IsChecked = true;
                }
                PropCoverNoneRadio.IsEnabled = false;
            }
        }

        /// <summary>
        /// The four content pages that selectPage can show; each maps to one panel and one nav
        /// button.
        /// </summary>
        private enum SetupPage
        {
            Load,
            Panel,
            State,
            Options
        }
    }
}
