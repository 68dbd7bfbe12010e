/*
 * Maps each ViewModelBase instance to a view by renaming "ViewModel" to "View" in its full type
 * name and creating that type.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Dalnovo.Common.Abstracts.ViewModels;

namespace Dalnovo;

public class ViewLocator : IDataTemplate
{
    public Control? Build(object? param)
    {
        if (param is null)
            return null;

        var name = param.GetType().FullName!.Replace("ViewModel", "View", StringComparison.Ordinal);
        // Without an assembly name, this finds only types in the calling assembly or the core
        // library; anything else yields the Not Found text.
        var type = Type.GetType(name);

        if (type != null)
        {
            return (Control)Activator.CreateInstance(type)!;
        }

        return new TextBlock { Text = "Not Found: " + name };
    }

    public bool Match(object? data)
    {
        return data is ViewModelBase;
    }
}
