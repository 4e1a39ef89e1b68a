/*
 * One-way WPF binding that indexes TranslationService.Instance by key; for example, name "Title"
 * gives the path "[Title]".
 */
using System.Windows.Data;
using TELRALOR.Common.Services;

namespace TELRALOR.Common.Extensions;

public class LocalizationExtension : Binding
{
    public LocalizationExtension(string name) : base($"[{name}]")
    {
        Mode = BindingMode.OneWay;
        Source = TranslationService.Instance;
    }
}
