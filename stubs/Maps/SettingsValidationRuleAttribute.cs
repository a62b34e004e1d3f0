// Stand-in for the Maps host's attribute naming the resource text shown while a settings page is invalid.
using System;

namespace Maps.Plugins.ViewModels.Interfaces
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SettingsValidationRuleAttribute : Attribute
    {
        public string SettingsValidationMessage { get; set; }
    }
}
