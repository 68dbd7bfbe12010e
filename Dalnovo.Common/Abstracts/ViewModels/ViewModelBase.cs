using CommunityToolkit.Mvvm.ComponentModel;

namespace Dalnovo.Common.Abstracts.ViewModels;

public abstract class ViewModelBase : ObservableObject
{
}
