/*
 * Backs one compiled attribute of a mower node that has a get element for reading and a set
 * element for writing. UpdateParametersAsync sends the get element's request through the send
 * helper and copies the returned out parameters onto the matching parameter view models.
 * SetParametersAsync builds a text command from the parameter view models and sends it. Both
 * methods report through ExecutionSuccess and ExecutionMessage, and the first fetch may also
 * change IsHidden. GetCommand and SetCommand wrap the two methods, and a successful set on an
 * action attribute also awaits the callback given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface;
using JalveLor.RalretraParser;
using JalveLor.RalretraParser.RalretraAttributeCompilation;

namespace JalveLor.Robotics.UI.ViewModels.OperationsViewModels
{
    [System.Diagnostics.DebuggerDisplay("OperationAttributeViewModel: {Name}")]
    public class OperationAttributeViewModel : OperationAttributeBaseViewModel
    {
        /// <summary>
        /// Only passed to the action callback after a successful execute; GetCommand runs with
        /// CancellationToken.None instead.
        /// </summary>
        private CancellationToken _cancellationToken;
        /// <summary>
        /// Either element may be null, and then the get text properties return an empty string and
        /// SetParametersAsync returns without sending.
        /// </summary>
        private RalretraElement _getElement;
        private RalretraElement _setElement;
        /// <summary>
        /// Awaited only after a successful set on an attribute whose compiled type is Action.
        /// </summary>
        private Func<CancellationToken, Task> _actionHasBeenExecuted;

        public OperationAttributeViewModel(CompiledAttribute compiledGroupAttribute, RalretraElement getElement, RalretraElement setElement, IMowerNode mowerNode,  IOperationSendHelper sendHelper, Func<CancellationToken, Task> actionHasBeenExecuted, CancellationToken cancellationToken, string indexDescription = "", string indexValue = "")
            : base(mowerNode, sendHelper, compiledGroupAttribute)
        {
            // SetUpParameters stores the get and set elements, which GetParameterName and
            // GetRalretraArgumentForParameter read, and it runs before CreateParameters.
            SetUpParameters(getElement, setElement, actionHasBeenExecuted, cancellationToken);
            CreateParameters(indexDescription, indexValue);
        }

        public string GetCommandAsString
        {
            get
            {
                if (_getElement == null)
                {
                    return string.Empty;
                }

                // For a get element F.C with in parameter idx holding 2, this yields "F.C(idx:2)";
                // several parameters are joined with a comma and a space.
                return _getElement.FamilyAndCommand + "(" + ParametersWithValueToString(_getElement.InParameters) + ")";
            }
        }

        public string GetFamilyAndCommand
        {
            get
            {
                if (_getElement == null)
                {
                    return string.Empty;
                }

                return _getElement.FamilyAndCommand;
            }
        }

        public string SetFamilyAndCommand
        {
            get
            {
                if (_setElement == null)
                {
                    return string.Empty;
                }

                return _setElement.FamilyAndCommand;
            }
        }

        public virtual async Task SetParametersAsync()
        {
            if (_setElement == null)
            {
                return;
            }

            // Builds text such as "F.C(a:1,b:0A1B)", with pairs joined by a bare comma; a set
            // element without in parameters gives "F.C()".
            string setCommand = _setElement.FamilyAndCommand + "(";
            if (_setElement.InParameters.Any())
            {
                var parameterStrings = new List<string>();
                foreach (var elementInParameter in _setElement.InParameters)
                {
                    // Each in parameter of the set element must have a parameter view model with
                    // the same name; if one is missing, the set fails with an internal error and
                    // nothing is sent.
                    var parameter = Parameters.FirstOrDefault(x => x.Name == elementInParameter.Key);
                    if (parameter == null)
                    {
                        ExecutionSuccess = false;
                        ExecutionMessage = "Failed to set, Error: internal error";
                        _logger.Error("Set parameter failed, parameter was null");
                        return;
                    }

                    // A parameter without an argument stops the whole set as "Not available", so
                    // no partial command is sent.
                    if (parameter.RalretraArgument == null)
                    {
                        ExecutionSuccess = false;
                        ExecutionMessage = "Failed to set, Error: Not available";
                        _logger.Warn("Set parameter failed ralretra argument was null, parameter name: " + parameter.Name);
                        return;
                    }
                    
                    string parameterString;
                    try
                    {
                        if (elementInParameter.Value.Type.SimpleType == RalretraSimpleType.Bool)
                        {
                            // An empty bool value is written as false.ToString(), which is
                            // "False", before it is read back as text.
                            parameter.RalretraArgument.Value = string.IsNullOrEmpty(parameter.RalretraArgument.ValueAsString) ? false.ToString() : parameter.RalretraArgument.ValueAsText;
                        }

                        string tempArgument;
                        if (elementInParameter.Value.Type.SimpleType == RalretraSimpleType.ByteArray)
                        {
                            // Spaces are stripped from byte arrays, so "0A 1B" is sent as "0A1B".
                            tempArgument = parameter.RalretraArgument.ValueAsText.Replace(" ", "");
                        }
                        else
                        {
                            tempArgument = parameter.RalretraArgument.ValueAsText;
                        }

                        parameterString = elementInParameter.Key + ":" + tempArgument;
                    }
                    catch (FormatException)
                    {
                        ExecutionSuccess = false;
                        ExecutionMessage = "Failed to set, Error: No value";
                        _logger.Warn("Set parameter failed wrong format, parameter name: " + parameter.Name);
                        return;
                    }

                    parameterStrings.Add(parameterString);
                }

                var paramsString = string.Join(",", parameterStrings);
                setCommand = setCommand + paramsString;
            }

            setCommand = setCommand + ")";
            
            var response = await _sendHelper.SendAsync(setCommand, _mowerNode);
            // Ok alone counts as success, and the message is then replaced: "Execute successful"
            // for actions and "Set successful" otherwise.
            ExecutionSuccess = response.ResponseResult == ResponseResult.Ok;
            ExecutionMessage = ExecutionSuccess == true ? "Set successful" : "Failed to set, Error: " + response.Error;
            if (ExecutionSuccess.Value)
            {
                ExecutionMessage =  IsAction ?"Execute successful" : "Set successful";
            }
            else
            {
                // A failure message carries the response result and, if present, the error text,
                // e.g. "Operation failed: Error, error: x".
                string message = $"Operation failed: {response.ResponseResult}";
                if (!string.IsNullOrEmpty(response.Error))
                {
                    message += ", error: " + response.Error;
                }
                ExecutionMessage = message;
            }

            if (ExecutionSuccess.GetValueOrDefault())
            {
                // Edited marks are cleared only after success, so values from a failed set stay
                // marked as edited.
                foreach (var operationParameterViewModel in Parameters)
                {
                    operationParameterViewModel.Edited = false;
                }
            }

            if (ExecutionSuccess.GetValueOrDefault() && CompiledAttributeInfo.AttributeType == CompiledAttributeType.Action)
            {
                // The callback runs last, after the messages and Edited marks are updated.
                await _actionHasBeenExecuted(_cancellationToken);
            }
        }

        public override async Task UpdateParametersAsync(CancellationToken cancellationToken)
        {
            Edited = false;
            if (CompiledAttributeInfo.AttributeType == CompiledAttributeType.Action)
            {
                // For actions, a parameter that has no argument yet takes the set element's
                // in-parameter argument, while arguments that already exist are kept; names
                // without a matching parameter are logged and skipped.
                foreach (var elementInParameter in _setElement.InParameters)
                {
                    var parameter = Parameters.FirstOrDefault(p => p.Name == elementInParameter.Key);
                    if (parameter == null)
                    {
                        _logger.Warn("Failed to update parameter, could not find " + elementInParameter.Key + " parameter");
                    }
                    else
                    {
                        if (parameter.RalretraArgument == null)
                        {
                            parameter.RalretraArgument = elementInParameter.Value;
                        }
                    }
                }

                // Actions are shown on the first fetch whatever the get result is.
                if (_initialFetch && GlobalOperationSettings.UpdateIsHiddenStateAfterInitialFetch)
                {
                    IsHidden = false;
                }
            }

            // With no get element the method returns here, so _initialFetch is not cleared.
            if (_getElement == null)
            {
                return;
            }
            
            var indexParameter = Parameters.FirstOrDefault(p => p.IsIndex);
            if (indexParameter != null)
            {
                // The index parameter takes the argument stored under its name in the get
                // element's in parameters.
                indexParameter.RalretraArgument = _getElement.InParameters[indexParameter.Name];
            }
            
            var request = _getElement.RequestAsText();
            var result = await _sendHelper.SendAsync(request, _mowerNode);
            ExecutionSuccess = result.ResponseResult == ResponseResult.Ok;
            if (ExecutionSuccess.GetValueOrDefault())
            {
                ExecutionMessage = "Get successful";
                // Set out parameters
                foreach (var resultOutParameter in result.OutParameters)
                {
                    // Returned out parameters are matched by name; unknown names are logged and
                    // skipped, and matched ones take the returned argument and lose their Edited
                    // mark.
                    var parameter = Parameters.FirstOrDefault(p => p.Name == resultOutParameter.Key);
                    if (parameter == null)
                    {
                        _logger.Warn("Failed to update parameter, could not find " + resultOutParameter.Key + " parameter");
                    }
                    else
                    {
                        parameter.RalretraArgument = resultOutParameter.Value;
                        parameter.Edited = false;
                    }
                }

                if (_initialFetch && GlobalOperationSettings.UpdateIsHiddenStateAfterInitialFetch)
                {
                    IsHidden = false;
                }
            }
            else
            {
                // The error text is lowercased, so "Unknown" and "AccessDenied" match as well.
                if (result.ResponseResult == ResponseResult.Error && result.Error.ToLower() == "unknown")
                {
                    ExecutionMessage = "Not available for this device type";
                }
                else if (result.ResponseResult == ResponseResult.Error && result.Error.ToLower() == "accessdenied")
                {
                    ExecutionMessage = "Not available, login needed";
                }
                else
                {
                    ExecutionMessage = $"Failed to get, ResponseResult: {result.ResponseResult}";
                }
                
                // A failed first fetch hides the attribute, and a successful one shows it.
                if (_initialFetch && GlobalOperationSettings.UpdateIsHiddenStateAfterInitialFetch)
                {
                    IsHidden = true;
                }
            }

            // Cleared after any fetch that has a get element, so IsHidden changes only on the
            // first such fetch.
            _initialFetch = false;
        }

        protected override string GetParameterName(CompiledAttributeCommand.Parameter parameter)
        {
            string name;
            // Several get out parameters or several set in parameters keep each parameter's own
            // name; a single-value attribute labels its only parameter with the attribute's Name.
            if (_getElement?.OutParameters != null && _getElement.OutParameters.Count > 1)
            {
                name = parameter.Name;
            }
            else if (_setElement?.InParameters != null && _setElement.InParameters.Count > 1)
            {
                name = parameter.Name;
            }
            else
            {
                name = Name;
            }

            return name;
        }

        protected override RalretraArgument GetRalretraArgumentForParameter(CompiledAttributeCommand.Parameter parameter)
        {
            // FirstOrDefault on a dictionary yields a default pair whose Value is null, so a name
            // missing from the get outputs falls back to the set inputs.
            return _getElement?.OutParameters.FirstOrDefault(x => x.Key == parameter.Name).Value ?? _setElement?.InParameters.FirstOrDefault(x => x.Key == parameter.Name).Value;
        }

        private void SetUpParameters(RalretraElement getElement, RalretraElement setElement, Func<CancellationToken, Task> actionHasBeenExecuted, CancellationToken cancellationToken)
        {
            _getElement = getElement;
            _setElement = setElement;

            // The commands wrap the async methods so the view can trigger a get or a set.
            SetCommand = new Command(async () => await SetParametersAsync());
            GetCommand = new Command(async () => await UpdateParametersAsync(CancellationToken.None));
            _actionHasBeenExecuted = actionHasBeenExecuted;
            _cancellationToken = cancellationToken;
        }

        private string ParametersWithValueToString(Dictionary<string, RalretraArgument> parameters)
        {
            var paramStrings = new List<string>();
            // Produces "key:value" pairs from each argument's ValueAsText.
            foreach (var (key, value) in parameters)
            {
                var str = key + ":" + value.ValueAsText;
                paramStrings.Add(str);
            }

            return string.Join(", ", paramStrings);
        }
    }
}
