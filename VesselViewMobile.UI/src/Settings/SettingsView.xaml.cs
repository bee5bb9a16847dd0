/*
 * Builds a settings screen entirely in code. The screen is black, with a centered title framed by
 * two thin maroon lines above a scrolling list of eleven tappable setting rows. Each row stacks a
 * large white caption from the localized resources, a small gray label whose text is bound to a
 * property, and a gray hairline, and a tap anywhere on the row runs a bound command. The view
 * holds no state and handles no events itself: every value, every command and the visibility of
 * two rows come from a BindingContext that this code never sets. The constructor builds the whole
 * tree and assigns Content only as its last step.
 */
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.Shared;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Settings
{
    /// <summary>
    /// All row values, actions and visibility are bound by property name. The BindingContext must
    /// therefore expose LanguageValue, SoundsValue, SpeedUnitValue, DistanceUnitValue,
    /// VolumeUnitValue, FuelEconomyUnitValue, UnitOfMeasureValue, AutoSyncValue, SyncDataValue,
    /// EasyConnectValue and FactoryResetValue, the matching tap commands, and SyncVisible and
    /// FactoryResetVisible. In Xamarin.Forms a misspelled or missing path does not throw: the label
    /// stays blank or the tap does nothing.
    /// </summary>
    public class SettingsView: ContentView
    { 
        /// <summary>
        /// Initializes a new instance of the <see cref="T:VesselViewMobile.UI.Features.Settings.SettingsView"/> class.
        /// </summary>
        public SettingsView ()
        {
        // Outer layout with three rows. Row 0 holds the title band and row 1 holds the scroll
        // view, and both are Auto, so each takes the height its content requests. The third row is
        // sized Star and takes whatever height is left, but no child is placed in it here.
        // RowSpacing 0 keeps the title band and the list touching with no gap.
        var mainGrid = new Grid
            {
                BackgroundColor = Color.Black,
                RowSpacing = 0,
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                }
            };
        // Title band as a three by three grid. The two Star columns split the spare width equally,
        // so the Auto middle column, which holds the title, stays centered at any screen width.
        // Row 0 and row 2 carry the maroon rules and row 1 the title, and each row is sized to its
        // content.
        var menuGrid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };
        // Top maroon rule. This Add overload takes left, right, top and bottom, with right and
        // bottom exclusive, so 0, 3, 0, 1 spans all three columns of row 0 only. With a height
        // request of 0.5 it draws as a hairline across the full width.
        menuGrid.Children.Add(new BoxView
            {
                BackgroundColor = Color.Maroon,
                HeightRequest = 0.5,
                VerticalOptions = LayoutOptions.Start
            }, 0, 3, 0, 1);
        // Title caption in the middle cell, column 1 and row 1. It reads
        // Application.Current.Resources, so the view can only be built once the Application exists
        // and its resources hold the "HandsetFontStyle" key. Every label below repeats the same
        // lookup. If the entry is present but not a Style, "as Style" yields null and the label
        // keeps its default look instead of failing.
        menuGrid.Children.Add(new ExtendedLabel
            {
                Text = AppResources.Settings,
                FontSize = 25,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                BackgroundColor = Color.Black,
                Style = Application.Current.Resources["HandsetFontStyle"] as Style,
            }, 1, 1);
        // Bottom maroon rule. The span 0, 3, 2, 3 covers all three columns in row 2, so the title
        // sits between two identical lines.
        menuGrid.Children.Add(new BoxView
            {
                BackgroundColor = Color.Maroon,
                HeightRequest = 0.5,
                VerticalOptions = LayoutOptions.Start
            }, 0, 3, 2, 3);
        // The two-index overload places the title band in a single cell: column 0 and row 0 of the
        // outer grid.
        mainGrid.Children.Add(menuGrid, 0, 0);
        // The fully qualified name picks the Xamarin.Forms control. The scroll view gets its
        // content only after every row has been added to the list.
        var scrollView = new Xamarin.Forms.ScrollView();
        // Vertical stack for the setting rows. Rows appear in the order of the Add calls near the
        // end of the constructor, not the order in which they are built. The padding is 10 on the
        // left, top and right and 5 at the bottom, so the first row clears the title band by 10.
        var settingsList = new StackLayout
            {
                Padding = new Thickness(10, 10, 10, 5),
                VerticalOptions = LayoutOptions.StartAndExpand
            };
        // Value line of the language row, smaller and gray so it reads as secondary to the
        // caption. It is kept in its own variable, unlike the caption, so that a binding can be
        // attached once the object initializer has finished.
        var languageValue = new ExtendedLabel{
                                                FontSize=11,
                                                TextColor = Color.Gray,
                                                VerticalOptions = LayoutOptions.Center,
                                                VerticalTextAlignment =  TextAlignment.Center ,
                                                HorizontalOptions= LayoutOptions.StartAndExpand,
                                                Style = Application.Current.Resources["HandsetFontStyle"] as Style,
                                            };
        // The text follows LanguageValue on the inherited BindingContext. When the source raises
        // PropertyChanged for that name, the label updates without any code in this view.
        languageValue.SetBinding(Label.TextProperty, "LanguageValue");
        // One settings row: caption, bound value and gray hairline stacked vertically. Every later
        // row repeats this shape with new instances, because a Xamarin.Forms element can belong to
        // only one parent. CenterAndExpand lets the row share any extra vertical space in the
        // stack.
        var language = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                        {
                            new ExtendedLabel{ Text = AppResources.Language,
                                                FontSize=18,
                                                TextColor = Color.White,
                                                VerticalOptions = LayoutOptions.Center,
                                                VerticalTextAlignment =  TextAlignment.Center ,
                                                HorizontalOptions= LayoutOptions.StartAndExpand,
                                                Style = Application.Current.Resources["HandsetFontStyle"] as Style,
                                                },
                            languageValue,
                            new BoxView
                            {
                                BackgroundColor = Color.Gray,
                                HeightRequest = 0.5,
                                VerticalOptions = LayoutOptions.Start
                            }
                        }
            };
        // The recognizer is attached to the row layout rather than to a single label. A tap on the
        // caption, the value or the space between them therefore fires the same command.
        var languageTap = new TapGestureRecognizer();
        // The command is bound, not assigned. Once added to GestureRecognizers, the recognizer
        // takes the row's BindingContext, and the binding resolves whenever that context arrives,
        // so the order of this line and the next does not matter.
        languageTap.SetBinding(TapGestureRecognizer.CommandProperty, "LanguageTapCommand");
        language.GestureRecognizers.Add(languageTap);
        // Value line of the sounds row, with the same styling as every other value line.
        var soundsValue = new ExtendedLabel{
                                                FontSize=11,
                                                TextColor = Color.Gray,
                                                VerticalOptions = LayoutOptions.Center,
                                                VerticalTextAlignment =  TextAlignment.Center ,
                                                HorizontalOptions= LayoutOptions.StartAndExpand,
                                                Style = Application.Current.Resources["HandsetFontStyle"] as Style,
                                            };
        // Shows SoundsValue from the BindingContext.
        soundsValue.SetBinding(Label.TextProperty, "SoundsValue");
        // Sounds row, the second row on screen. Its caption comes from the Sound resource.
        var sounds = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                        {
                            new ExtendedLabel{ Text = AppResources.Sound,
                                                FontSize=18,
                                                TextColor = Color.White,
                                                VerticalOptions = LayoutOptions.Center,
                                                VerticalTextAlignment =  TextAlignment.Center ,
                                                HorizontalOptions= LayoutOptions.StartAndExpand,
                                                Style = Application.Current.Resources["HandsetFontStyle"] as Style,
                                                },
                            soundsValue,
                            new BoxView
                            {
                                BackgroundColor = Color.Gray,
                                HeightRequest = 0.5,
                                VerticalOptions = LayoutOptions.Start
                            }
                        }
            };
        var soundTap = new TapGestureRecognizer();
        // A tap on the sounds row runs SoundTapCommand.
        soundTap.SetBinding(TapGestureRecognizer.CommandProperty, "SoundTapCommand");
        sounds.GestureRecognizers.Add(soundTap);
        // Value line of the auto-sync row. This row is built before the unit rows but shown after
        // them, because only the Add calls decide the display order.
        var autoSyncValue = new ExtendedLabel{
                                                FontSize=11,
                                                TextColor = Color.Gray,
                                                VerticalOptions = LayoutOptions.Center,
                                                VerticalTextAlignment =  TextAlignment.Center ,
                                                HorizontalOptions= LayoutOptions.StartAndExpand,
                                                Style = Application.Current.Resources["HandsetFontStyle"] as Style,
                                            };
        autoSyncValue.SetBinding(Label.TextProperty, "AutoSyncValue");
        // Auto-sync row. Its caption comes from the AutoSync resource and its value from
        // AutoSyncValue.
        var autoSync = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                        {
                            new ExtendedLabel{ Text = AppResources.AutoSync,
                                                FontSize=18,
                                                TextColor = Color.White,
                                                VerticalOptions = LayoutOptions.Center,
                                                VerticalTextAlignment =  TextAlignment.Center ,
                                                HorizontalOptions= LayoutOptions.StartAndExpand,
                                                Style = Application.Current.Resources["HandsetFontStyle"] as Style,
                                                },
                            autoSyncValue,
                            new BoxView
                            {
                                BackgroundColor = Color.Gray,
                                HeightRequest = 0.5,
                                VerticalOptions = LayoutOptions.Start
                            }
                        }
            };
        var autoSyncTap = new TapGestureRecognizer();
        // A tap on the auto-sync row runs AutoSyncTapCommand.
        autoSyncTap.SetBinding(TapGestureRecognizer.CommandProperty, "AutoSyncTapCommand");
        autoSync.GestureRecognizers.Add(autoSyncTap);
        // Value line of the sync-data row, bound just below to SyncDataValue.
        var syncDataValue = new ExtendedLabel{
                                                FontSize=11,
                                                TextColor = Color.Gray,
                                                VerticalOptions = LayoutOptions.Center,
                                                VerticalTextAlignment =  TextAlignment.Center ,
                                                HorizontalOptions= LayoutOptions.StartAndExpand,
                                                Style = Application.Current.Resources["HandsetFontStyle"] as Style,
                                            };
        syncDataValue.SetBinding(Label.TextProperty, "SyncDataValue");
        // Sync-data row, shown directly after the auto-sync row.
        var syncData = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                        {
                            new ExtendedLabel{ Text = AppResources.SyncData,
                                                FontSize=18,
                                                TextColor = Color.White,
                                                VerticalOptions = LayoutOptions.Center,
                                                VerticalTextAlignment =  TextAlignment.Center ,
                                                HorizontalOptions= LayoutOptions.StartAndExpand,
                                                Style = Application.Current.Resources["HandsetFontStyle"] as Style,
                                                },
                            syncDataValue,
                            new BoxView
                            {
                                BackgroundColor = Color.Gray,
                                HeightRequest = 0.5,
                                VerticalOptions = LayoutOptions.Start
                            }
                        }
            };
        var syncDataTap = new TapGestureRecognizer();
        syncDataTap.SetBinding(TapGestureRecognizer.CommandProperty, "SyncDataTapCommand");
        // Visibility follows SyncVisible. When it is false the row is hidden and the StackLayout
        // gives it no space, so the automatic-connect and factory-reset rows move up. Until the
        // context supplies the value, the row keeps the default IsVisible of true.
        syncData.SetBinding(VisualElement.IsVisibleProperty, "SyncVisible");
        // The tap is attached whether or not the row is visible. A hidden row receives no taps, so
        // SyncDataTapCommand only runs while SyncVisible is true.
        syncData.GestureRecognizers.Add(syncDataTap);

        // Value line of the speed-unit row, bound below to SpeedUnitValue.
        var speedUnitValue = new ExtendedLabel{
                                                FontSize=11,
                                                TextColor = Color.Gray,
                                                VerticalOptions = LayoutOptions.Center,
                                                VerticalTextAlignment =  TextAlignment.Center ,
                                                HorizontalOptions= LayoutOptions.StartAndExpand,
                                                Style = Application.Current.Resources["HandsetFontStyle"] as Style,
                                            };
        speedUnitValue.SetBinding(Label.TextProperty, "SpeedUnitValue");
        // Speed-unit row, the first of four unit rows that follow language and sounds.
        var speedUnit = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                        {
                            new ExtendedLabel{ Text = AppResources.SpeedUnit,
                                                FontSize=18,
                                                TextColor = Color.White,
                                                VerticalOptions = LayoutOptions.Center,
                                                VerticalTextAlignment =  TextAlignment.Center ,
                                                HorizontalOptions= LayoutOptions.StartAndExpand,
                                                Style = Application.Current.Resources["HandsetFontStyle"] as Style,
                                                },
                            speedUnitValue,
                            new BoxView
                            {
                                BackgroundColor = Color.Gray,
                                HeightRequest = 0.5,
                                VerticalOptions = LayoutOptions.Start
                            }
                        }
            };
        var speedTap = new TapGestureRecognizer();
        // A tap on the speed row runs SpeedTapCommand.
        speedTap.SetBinding(TapGestureRecognizer.CommandProperty, "SpeedTapCommand");
        speedUnit.GestureRecognizers.Add(speedTap);
        // Value line of the distance-unit row, bound below to DistanceUnitValue.
        var distanceUnitValue = new ExtendedLabel{
                                                FontSize=11,
                                                TextColor = Color.Gray,
                                                VerticalOptions = LayoutOptions.Center,
                                                VerticalTextAlignment =  TextAlignment.Center ,
                                                HorizontalOptions= LayoutOptions.StartAndExpand,
                                                Style = Application.Current.Resources["HandsetFontStyle"] as Style,
                                            };
        distanceUnitValue.SetBinding(Label.TextProperty, "DistanceUnitValue");
        var distanceUnit = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                        {
                            new ExtendedLabel{ Text = AppResources.DistanceUnit,
                                                FontSize=18,
                                                TextColor = Color.White,
                                                VerticalOptions = LayoutOptions.Center,
                                                VerticalTextAlignment =  TextAlignment.Center ,
                                                HorizontalOptions= LayoutOptions.StartAndExpand,
                                                Style = Application.Current.Resources["HandsetFontStyle"] as Style,
                                                },
                            distanceUnitValue,
                            new BoxView
                            {
                                BackgroundColor = Color.Gray,
                                HeightRequest = 0.5,
                                VerticalOptions = LayoutOptions.Start
                            }
                        }
            };
        var distanceTap = new TapGestureRecognizer();
        // A tap on the distance row runs DistanceTapCommand.
        distanceTap.SetBinding(TapGestureRecognizer.CommandProperty, "DistanceTapCommand");
        distanceUnit.GestureRecognizers.Add(distanceTap);
        // Value line of the volume-unit row, bound below to VolumeUnitValue.
        var volumeUnitValue = new ExtendedLabel{
                                                FontSize=11,
                                                TextColor = Color.Gray,
                                                VerticalOptions = LayoutOptions.Center,
                                                VerticalTextAlignment =  TextAlignment.Center ,
                                                HorizontalOptions= LayoutOptions.StartAndExpand,
                                                Style = Application.Current.Resources["HandsetFontStyle"] as Style,
                                            };
        volumeUnitValue.SetBinding(Label.TextProperty, "VolumeUnitValue");
        var volumeUnit = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                        {
                            new ExtendedLabel{ Text = AppResources.VolumeUnit,
                                                FontSize=18,
                                                TextColor = Color.White,
                                                VerticalOptions = LayoutOptions.Center,
                                                VerticalTextAlignment =  TextAlignment.Center ,
                                                HorizontalOptions= LayoutOptions.StartAndExpand,
                                                Style = Application.Current.Resources["HandsetFontStyle"] as Style,
                                                },
                            volumeUnitValue,
                            new BoxView
                            {
                                BackgroundColor = Color.Gray,
                                HeightRequest = 0.5,
                                VerticalOptions = LayoutOptions.Start
                            }
                        }
            };
        var volumeTap = new TapGestureRecognizer();
        // A tap on the volume row runs VolumeTapCommand.
        volumeTap.SetBinding(TapGestureRecognizer.CommandProperty, "VolumeTapCommand");
        volumeUnit.GestureRecognizers.Add(volumeTap);
        // Value line of the fuel-economy row, bound below to FuelEconomyUnitValue.
        var fuelEconomyUnitValue = new ExtendedLabel{
                                                FontSize=11,
                                                TextColor = Color.Gray,
                                                VerticalOptions = LayoutOptions.Center,
                                                VerticalTextAlignment =  TextAlignment.Center ,
                                                HorizontalOptions= LayoutOptions.StartAndExpand,
                                                Style = Application.Current.Resources["HandsetFontStyle"] as Style,
                                            };
        fuelEconomyUnitValue.SetBinding(Label.TextProperty, "FuelEconomyUnitValue");
        // The caption text comes from the MileageUnits resource, while the value path and the
        // command path use FuelEconomy names. Renaming one side leaves the other unchanged.
        var FuelEconomyUnit = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                        {
                            new ExtendedLabel{ Text = AppResources.MileageUnits,
                                                FontSize=18,
                                                TextColor = Color.White,
                                                VerticalOptions = LayoutOptions.Center,
                                                VerticalTextAlignment =  TextAlignment.Center ,
                                                HorizontalOptions= LayoutOptions.StartAndExpand,
                                                Style = Application.Current.Resources["HandsetFontStyle"] as Style,
                                                },
                            fuelEconomyUnitValue,
                            new BoxView
                            {
                                BackgroundColor = Color.Gray,
                                HeightRequest = 0.5,
                                VerticalOptions = LayoutOptions.Start
                            }
                        }
            };
        var fuelEconomyTap = new TapGestureRecognizer();
        // A tap on the fuel-economy row runs FuelEconomyTapCommand.
        fuelEconomyTap.SetBinding(TapGestureRecognizer.CommandProperty, "FuelEconomyTapCommand");
        FuelEconomyUnit.GestureRecognizers.Add(fuelEconomyTap);
        // Value line of the unit-system row, bound below to UnitOfMeasureValue.
        var unitOfMeasureValue = new ExtendedLabel{
                                                FontSize=11,
                                                TextColor = Color.Gray,
                                                VerticalOptions = LayoutOptions.Center,
                                                VerticalTextAlignment =  TextAlignment.Center ,
                                                HorizontalOptions= LayoutOptions.StartAndExpand,
                                                Style = Application.Current.Resources["HandsetFontStyle"] as Style,
                                            };
        unitOfMeasureValue.SetBinding(Label.TextProperty, "UnitOfMeasureValue");
        // Unit-system row, placed right after the individual unit rows. Its caption comes from the
        // UnitsOfMeasurement resource.
        var unitOfMeasure = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                        {
                            new ExtendedLabel{ Text = AppResources.UnitsOfMeasurement,
                                                FontSize=18,
                                                TextColor = Color.White,
                                                VerticalOptions = LayoutOptions.Center,
                                                VerticalTextAlignment =  TextAlignment.Center ,
                                                HorizontalOptions= LayoutOptions.StartAndExpand,
                                                Style = Application.Current.Resources["HandsetFontStyle"] as Style,
                                                },
                            unitOfMeasureValue,
                            new BoxView
                            {
                                BackgroundColor = Color.Gray,
                                HeightRequest = 0.5,
                                VerticalOptions = LayoutOptions.Start
                            }
                        }
            };
        var uomTap = new TapGestureRecognizer();
        // The path is spelled UoMTapCommand, and the source property must match this exact
        // spelling for the tap to do anything.
        uomTap.SetBinding(TapGestureRecognizer.CommandProperty, "UoMTapCommand");
        unitOfMeasure.GestureRecognizers.Add(uomTap);
        // Value line of the automatic-connect row, bound below to EasyConnectValue.
        var easyConnectValue = new ExtendedLabel{
                                                FontSize=11,
                                                TextColor = Color.Gray,
                                                VerticalOptions = LayoutOptions.Center,
                                                VerticalTextAlignment =  TextAlignment.Center ,
                                                HorizontalOptions= LayoutOptions.StartAndExpand,
                                                Style = Application.Current.Resources["HandsetFontStyle"] as Style,
                                            };
        easyConnectValue.SetBinding(Label.TextProperty, "EasyConnectValue");
        // The caption comes from AutomaticConnectAtAppStart, while the value and command paths use
        // EasyConnect names.
        var easyConnect = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                        {
                            new ExtendedLabel{ Text = AppResources.AutomaticConnectAtAppStart,
                                                FontSize=18,
                                                TextColor = Color.White,
                                                VerticalOptions = LayoutOptions.Center,
                                                VerticalTextAlignment =  TextAlignment.Center ,
                                                HorizontalOptions= LayoutOptions.StartAndExpand,
                                                Style = Application.Current.Resources["HandsetFontStyle"] as Style,
                                                },
                            easyConnectValue,
                            new BoxView
                            {
                                BackgroundColor = Color.Gray,
                                HeightRequest = 0.5,
                                VerticalOptions = LayoutOptions.Start
                            }
                        }
            };
        var easyConnectTap = new TapGestureRecognizer();
        // A tap on the automatic-connect row runs EasyConnectTapCommand.
        easyConnectTap.SetBinding(TapGestureRecognizer.CommandProperty, "EasyConnectTapCommand");
        easyConnect.GestureRecognizers.Add(easyConnectTap);

        // Value line of the factory-reset row, bound below to FactoryResetValue.
        var factoryResetValue = new ExtendedLabel{
                                                FontSize=11,
                                                TextColor = Color.Gray,
                                                VerticalOptions = LayoutOptions.Center,
                                                VerticalTextAlignment =  TextAlignment.Center ,
                                                HorizontalOptions= LayoutOptions.StartAndExpand,
                                                Style = Application.Current.Resources["HandsetFontStyle"] as Style,
                                            };
        factoryResetValue.SetBinding(Label.TextProperty, "FactoryResetValue");
        // Factory-reset row, added last so it sits at the bottom of the list.
        var factoryReset = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                        {
                            new ExtendedLabel{ Text = AppResources.FactoryReset,
                                                FontSize=18,
                                                TextColor = Color.White,
                                                VerticalOptions = LayoutOptions.Center,
                                                VerticalTextAlignment =  TextAlignment.Center ,
                                                HorizontalOptions= LayoutOptions.StartAndExpand,
                                                Style = Application.Current.Resources["HandsetFontStyle"] as Style,
                                                },
                            factoryResetValue,
                            new BoxView
                            {
                                BackgroundColor = Color.Gray,
                                HeightRequest = 0.5,
                                VerticalOptions = LayoutOptions.Start
                            }
                        }
            };
        var factoryResetTap = new TapGestureRecognizer();
        factoryResetTap.SetBinding(TapGestureRecognizer.CommandProperty, "FactoryResetTapCommand");
        // Visibility follows FactoryResetVisible in the same way as the sync-data row. When it is
        // false, the row takes no space and its command cannot be tapped.
        factoryReset.SetBinding(VisualElement.IsVisibleProperty, "FactoryResetVisible");
        factoryReset.GestureRecognizers.Add(factoryResetTap);
            
        // Display order, top to bottom: language, sounds, speed, distance, volume, fuel economy,
        // unit system, auto sync, sync data, automatic connect and factory reset. Reordering these
        // eleven Add calls alone reorders the screen.
        settingsList.Children.Add(language);
        settingsList.Children.Add(sounds);
        settingsList.Children.Add(speedUnit);
        settingsList.Children.Add(distanceUnit);
        settingsList.Children.Add(volumeUnit);
        settingsList.Children.Add(FuelEconomyUnit);
        settingsList.Children.Add(unitOfMeasure);
        settingsList.Children.Add(autoSync);
        settingsList.Children.Add(syncData);
        settingsList.Children.Add(easyConnect);
        settingsList.Children.Add(factoryReset);
        // The stack is wrapped in the scroll view so that rows taller than the available height
        // can be scrolled.
        scrollView.Content = settingsList;
        // The scroll view goes in the outer grid's second row, directly under the title band.
        mainGrid.Children.Add(scrollView, 0, 1);
        // Content is assigned last, so the fully built tree is attached in one step. The bindings
        // set above resolve once this view receives a BindingContext, whether set on it directly
        // or inherited from a parent.
        Content = mainGrid;
         }
    }
}
