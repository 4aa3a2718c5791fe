/*
 * Base for page view models: change notification plus navigation hooks that complete at once.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Wpf.Ui.Abstractions.Controls;

namespace SylaRel.ViewModels
{
    public abstract class ViewModel : ObservableObject, INavigationAware
    {
        public Task OnNavigatedFromAsync() => Task.CompletedTask;
        public Task OnNavigatedToAsync() => Task.CompletedTask;
    }
}
