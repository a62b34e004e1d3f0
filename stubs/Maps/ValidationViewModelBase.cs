// Stand-in for the Maps host's validating view-model base: evaluates its rules when their properties change.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Maps.Plugins.ViewModels.Validation;

namespace Maps.Plugins.ViewModels.Validation.Base
{
    public abstract class ValidationViewModelBase : ViewModelBase, INotifyDataErrorInfo
    {
        private readonly Dictionary<string, List<ValidationError>> errors = new Dictionary<string, List<ValidationError>>();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public ValidationRules Rules { get; } = new ValidationRules();

        public bool HasErrors => errors.Count > 0;

        public IList<ValidationError> GetErrors(string propertyName)
        {
            return propertyName != null && errors.TryGetValue(propertyName, out var list) ? list : new List<ValidationError>();
        }

        IEnumerable INotifyDataErrorInfo.GetErrors(string propertyName) => GetErrors(propertyName);

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            var properties = Rules.Where(rule => string.IsNullOrEmpty(propertyName) || rule.CheckValidationEveryTime || rule.PropertyName == propertyName || rule.DependsOn.Contains(propertyName))
                .Select(rule => rule.PropertyName).Distinct().ToList();
            foreach (var property in properties)
            {
                Validate(property);
            }
        }

        private void Validate(string propertyName)
        {
            var found = Rules.Where(rule => rule.PropertyName == propertyName && !rule.IsValid())
                .Select(rule => new ValidationError(rule.Message(), false)).ToList();
            errors.TryGetValue(propertyName, out var old);
            if ((old ?? new List<ValidationError>()).Select(e => e.ToString()).SequenceEqual(found.Select(e => e.ToString())))
            {
                return;
            }

            bool hadErrors = HasErrors;
            if (found.Count > 0)
            {
                errors[propertyName] = found;
            }
            else
            {
                errors.Remove(propertyName);
            }

            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            if (hadErrors != HasErrors)
            {
                base.OnPropertyChanged(nameof(HasErrors));
            }
        }
    }

    public class ValidationRule
    {
        public string PropertyName { get; set; }

        public string[] DependsOn { get; set; }

        public Func<string> Message { get; set; }

        public Func<bool> IsValid { get; set; }

        /// <summary>Gets or sets whether the rule is checked on every property change, not only on its own properties'.</summary>
        public bool CheckValidationEveryTime { get; set; }
    }

    public class ValidationRules : List<ValidationRule>
    {
        public void Add(string propertyName, Func<string> message, Func<bool> isValid, bool checkValidationEveryTime = false)
        {
            Add(propertyName, new string[0], message, isValid, checkValidationEveryTime);
        }

        /// <param name="evaluateWhenModelPropertyChanges">The older name of <paramref name="checkValidationEveryTime"/>.</param>
        public void Add(string propertyName, string[] dependsOn, Func<string> message, Func<bool> isValid, bool checkValidationEveryTime = false, bool evaluateWhenModelPropertyChanges = false)
        {
            Add(new ValidationRule { PropertyName = propertyName, DependsOn = dependsOn, Message = message, IsValid = isValid, CheckValidationEveryTime = checkValidationEveryTime || evaluateWhenModelPropertyChanges });
        }
    }
}

namespace Maps.Plugins.ViewModels.Validation
{
    public class ValidationError
    {
        public ValidationError(string message, bool isNotBlocking)
        {
            Message = message;
            IsNotBlocking = isNotBlocking;
        }

        public string Message { get; }

        public bool IsNotBlocking { get; }

        public override string ToString() => Message;
    }
}
