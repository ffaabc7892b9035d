/*
 * The base of every view model: change notification for the window's bindings.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZebraEmulator.App.ViewModels;

public abstract class ViewModelBase : ObservableObject;
