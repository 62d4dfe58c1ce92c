/*
 * Produces autocomplete suggestions for "family.command(arg:...)" text from the elements of a
 * RalretraModel. Evaluate is the entry point. Once the text holds both a dot and an opening
 * parenthesis, it builds one token with argument positions and enum value choices. Otherwise it
 * lists matching families, commands or full signatures. Calling it again with the same text steps
 * through the cached result list, and calling it again on a call expression steps through its
 * arguments, so the fields carry state between calls. Reset, SelectArgument and swapping the model
 * clear that state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalveLor.RalretraParser;

public class RalretraIntelliSense
{
    /// <summary>
    /// The text behind the cached results. It is compared case-insensitively, so unchanged text
    /// cycles through the results instead of querying again.
    /// </summary>
    private string _lastEvaluatedString = "";
    private List<Tokens> _lastEvaluationResult = new();
    /// <summary>
    /// Position in _lastEvaluationResult returned by the latest Evaluate; it wraps to 0 past the
    /// end.
    /// </summary>
    private int _evaluatedIndex;
    /// <summary>
    /// The argument the next call-expression Evaluate marks as default; it advances by one on each
    /// such call.
    /// </summary>
    private int _argIndex;
    private RalretraModel? _model;

    public RalretraModel? Model
    {
        set
        {
            // Assigning the same model keeps all state, and so does a first assignment over null;
            // only replacing one model with another clears it.
            if (_model != value)
            {
                if (_model != null)
                {
                    _lastEvaluatedString = "";
                    _evaluatedIndex = 0;
                    _lastEvaluationResult = new List<Tokens>();
                    _argIndex = 0;
                }

                _model = value;
            }
        }
        get => _model;
    }

    /// <summary>
    /// Reset the intellisense
    /// </summary>
    public void Reset()
    {
        _lastEvaluatedString = "";
        _lastEvaluationResult.Clear();
        _evaluatedIndex = 0;
        _argIndex = 0;
    }


    /// <summary>
    /// Returns the current suggestion, or an empty Tokens when nothing matches.
    /// </summary>
    public Tokens? Evaluate(string? text)
    {
        if (TextHasFamilyAndCommand(text))
        {
            var token = new Tokens();
            UpdateToken(token, text, _argIndex);
            token.SelectedArgument = _argIndex >= 0 ? _argIndex : -1;
            _argIndex++;

            // Cycles the selection: with three arguments, successive calls select 0, 1, 2, then 0
            // again. With no colons, Arguments is empty and the index stays 0.
            if (_argIndex >= token.Arguments.Count)
            {
                _argIndex = 0;
            }

            return token;
        }
        else
        {
            // The text is not a call expression, so the argument cycle restarts for the next one.
            _argIndex = 0;
            if (text.Equals(_lastEvaluatedString, StringComparison.CurrentCultureIgnoreCase))
            {
                _evaluatedIndex++;
                if (_evaluatedIndex >= _lastEvaluationResult.Count)
                {
                    _evaluatedIndex = 0;
                }
            }
            else
            {
                _lastEvaluatedString = text;
                _evaluatedIndex = 0;
                // The argument list is discarded. Splitting "Fam.Cm" gives family "Fam" and
                // command "Cm"; plain "Fa" gives no command.
                Split(text, out string? family, out string? command, new List<string>());

                if (command != null)
                {
                    _lastEvaluationResult = EvaluateCommand(family, command);
                }
                else
                {
                    // Families matching the text as a prefix come first, followed by signatures
                    // that contain it anywhere.
                    _lastEvaluationResult = EvaluateFamily(text);
                    _lastEvaluationResult.AddRange(EvaluateAny(text));
                }
            }
                
            if (_lastEvaluationResult.Count > _evaluatedIndex)
            {
                return _lastEvaluationResult[_evaluatedIndex];
            }
        }

        return new Tokens();
    }

    public List<Tokens> EvaluateAny(string text)
    {
        var result = new List<Tokens>();
        // Case-insensitive substring search over full signatures, without duplicates and sorted;
        // it is null when no model is set.
        var a = Model?.Elements.Select(i => i.ToStringWithParams).Where(si => si.ToUpper().Contains(text.ToUpper())).Distinct().OrderBy(any => any);

        if (a != null)
        {
            var hasFamily = TextHasFamily(text);
            foreach (var anyString in a)
            {
                // Setting Default to the length puts the caret after the inserted signature.
                var token = new Tokens { Text = anyString, Default = anyString.Length };
                result.Add(token);
                // Argument positions are only worked out when the typed text already contains a
                // dot.
                if (hasFamily)
                {
                    UpdateToken(token, anyString);
                }
            }
        }

        return result;
    }

    public List<Tokens> EvaluateFamily(string family)
    {
        var result = new List<Tokens>();
        var f = Model?.Elements.Select(i => i.Family).Where(si => si.StartsWith(family, StringComparison.CurrentCultureIgnoreCase)).Distinct().OrderBy(familyString => familyString);

        if (f != null)
        {
            foreach (var familyString in f)
            {
                var token = new Tokens { Text = familyString, Default = familyString.Length };
                result.Add(token);
            }
        }

        return result;
    }

    public List<Tokens> EvaluateCommand(string family, string command)
    {
        var result = new List<Tokens>();
        var a = Model?.Elements.Where(i => i.Family.Equals(family, StringComparison.CurrentCultureIgnoreCase));
        // Turned into an array once because it is enumerated again below for the signature lookup.
        var elements = a as RalretraElement[] ?? a?.ToArray();

        var c = elements?.Select(i => i.Command).Where(si => si.StartsWith(command, StringComparison.CurrentCultureIgnoreCase)).Distinct().OrderBy(commandString => commandString);
        if (c != null)
        {
            foreach (var commandString in c)
            {
                string combined = family + "." + commandString;
                // Takes the signature of the first element with that family and command, or null
                // if there is none.
                var t = elements.FirstOrDefault(i => i.FamilyAndCommand.Equals(combined, StringComparison.CurrentCultureIgnoreCase))?.ToStringWithParams;
                Tokens token = PopulateToken(t);
                result.Add(token);
            }
        }

        return result;
    }

    public void SelectArgument(int index)
    {
        Reset();
        // Negative indices become 0; the next call-expression Evaluate marks this argument as
        // default.
        _argIndex = index >= 0 ? index : 0;
    }

    #region Private

    private bool TextHasFamilyAndCommand(string? text)
    {
        return text.Contains(".") && text.Contains("(");
    }

    private bool TextHasFamily(string? text)
    {
        return text.Contains(".");
    }

    /// <summary>
    /// Splits on '.', '(', ')' and ':'. From the third piece on, pieces are paired as "name:value".
    /// For "Fam.Cmd(a:1)" the pieces are Fam, Cmd, a, 1 and an empty last one, giving the arguments
    /// "a:1" and ":".
    /// </summary>
    private void Split(string? text, out string? family, out string? command, List<string> arguments)
    {
        var ss = text.Split('.', '(', ')',':');
        switch (ss.Length)
        {
            case 0:
                family = null;
                command = null;
                break;
            case 1:
                family = ss[0];
                command = null;
                break;
            case 2:
                family = ss[0];
                command = ss[1];
                break;
            default:
            {
                family = ss[0];
                command = ss[1];
                for (int i = 2; i < ss.Length; i += 2)
                {
                    string s = ss[i] + ":";
                    if (i + 1 < ss.Length)
                    {
                        s += ss[i + 1];
                    }
                    arguments.Add(s);
                }

                break;
            }
        }
    }

    private Tokens PopulateToken(string? text)
    {
        Tokens token = new Tokens{Family = 0};
        UpdateToken(token, text);
        return token;
    }

    /// <summary>
    /// Fills in caret data for text. Command is the index just past the first dot (0 with no dot),
    /// Arguments holds the index just past each colon, and Default/DefaultSize select argument
    /// defaultArg. For "F.C(a:, b:)", Command is 2 and Arguments is [6, 10]; with defaultArg 0,
    /// Default is 6 with size 0.
    /// </summary>
    private void UpdateToken(Tokens tokens, string? text, int defaultArg = 0)
    {
        // Set the start of the commands
        tokens.Command = text.IndexOf(".", StringComparison.CurrentCultureIgnoreCase) + 1;
        tokens.Text = text;

        // With a dot, the caret defaults to the start of the command; a matching colon below
        // overrides this.
        if (tokens.Command > 0)
        {
            tokens.Default = tokens.Command;
            tokens.DefaultSize = 0;
        }

        int currentIndex = 0;
        int numArgs = 0;
        foreach (var c in text)
        {
            if (c == ':')
            {
                tokens.Arguments.Add(currentIndex + 1);
                if (numArgs == defaultArg)
                {
                    tokens.Default = currentIndex + 1;
                    tokens.DefaultSize = ArgumentSize(text, currentIndex + 1);
                }
                numArgs++;
            }
            currentIndex++;
        }

        // Without any colon, the caret goes to the end of the text instead.
        if (numArgs == 0)
        {
            tokens.Default = text.Length;
            tokens.DefaultSize = 0;
        }


        var fIndex = text.IndexOf(".", StringComparison.Ordinal);
        var commandIndex = text.IndexOf("(", StringComparison.Ordinal);
        // Value suggestions need a dot that is not at the start and comes before the first
        // parenthesis, with non-blank family and command text.
        if (commandIndex > fIndex && fIndex > 0)
        {
            var fText = text.Substring(0, fIndex).Trim();
            var commandText = text.Substring(fIndex + 1, commandIndex - (fIndex + 1)).Trim();
            if (!string.IsNullOrWhiteSpace(fText) && !string.IsNullOrWhiteSpace(commandText))
            {
                UpdateTokenValueSuggestions(tokens, fText, commandText);
            }
        }

    }

    private void UpdateTokenValueSuggestions(Tokens tokens, string family, string command)
    {
        var currentElement = _model?.Elements.FirstOrDefault(e => string.Equals(e.FamilyAndCommand, family + "." + command, StringComparison.CurrentCultureIgnoreCase));

        // Cleared first so that a token with no matching element carries no stale suggestions.
        tokens.ArgumentValues.Clear();

        if (currentElement == null)
        {
            return;
        }

        // Adds one list per input parameter in order, empty for non-enum types, so a list's index
        // matches its parameter's position.
        foreach (var parameter in currentElement.InParameters)
        {
            var values = new List<ArgumentValue>();
            if (parameter.Value.Type.IsEnum)
            {
                parameter.Value.Type.EnumElements.ForEach(s =>
                {
                    values.Add(new ArgumentValue
                    {
                        Value = s.Key, 
                        Description = s.Description
                    });
                });
            }

            tokens.ArgumentValues.Add(values);
        }
    }

    /// <summary>
    /// Determine the size as a text string of a single argument (within an argument list) seperated by either ' ' ':' ')' or ','
    /// </summary>
    /// <param name="text">The whole string test used in intellisense (i.e. family.command(arg1:, arg2:, arg3:)</param>
    /// <param name="startIndex">The Argument start</param>
    /// <returns>The length of the argument as a string</returns>
    private int ArgumentSize(string text, int startIndex)
    {
        var sub = text.Substring(startIndex);
        var ss = sub.Split(' ', ':', ')', ',');

        // Example: for "x:abc, y:" with start 2 the first piece is "abc", giving 3; an argument
        // that begins with a space gives 0.
        return ss.Length == 0 ? 0 : ss[0].Length;
    }

    #endregion
}
