// Stand-in for the in-game debug console package: a registry of named commands and a runner for typed command lines, headless.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

namespace IngameDebugConsole
{
    public static class DebugLogConsole
    {
        sealed class Command
        {
            public string name, description;
            public Delegate method;
            public ParameterInfo[] parameters;
        }

        static readonly List<Command> commands = new List<Command>();

        public static void AddCommand(string command, string description, Action method) => Add(command, description, method);
        public static void AddCommand<T1>(string command, string description, Action<T1> method) => Add(command, description, method);
        public static void AddCommand<TResult>(string command, string description, Func<TResult> method) => Add(command, description, method);

        // A command with the same name and parameter count replaces the earlier one.
        static void Add(string name, string description, Delegate method)
        {
            if (string.IsNullOrWhiteSpace(name) || name.Any(char.IsWhiteSpace) || method == null) { Debug.LogError("Command name can't be empty or contain whitespace, and the command needs a method."); return; }
            var parameters = method.Method.GetParameters();
            commands.RemoveAll(c => Same(c.name, name) && c.parameters.Length == parameters.Length);
            commands.Add(new Command { name = name, description = description, method = method, parameters = parameters });
        }

        static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        // Words are split on whitespace; "double quotes" keep a word with spaces together.
        public static void ExecuteCommand(string command)
        {
            if (command == null) return;
            var words = Regex.Matches(command, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
            if (words.Count == 0) return;
            var named = commands.Where(c => Same(c.name, words[0])).ToList();
            if (named.Count == 0) { Debug.LogWarning("Can't find command: " + words[0]); return; }
            var found = named.FirstOrDefault(c => c.parameters.Length == words.Count - 1);
            if (found == null) { Debug.LogWarning($"{words[0]} takes {string.Join(" or ", named.Select(c => c.parameters.Length))} parameter(s), not {words.Count - 1}"); return; }

            var args = new object[found.parameters.Length];
            for (int i = 0; i < args.Length; i++)
                if (!TryParse(words[i + 1], found.parameters[i].ParameterType, out args[i]))
                {
                    Debug.LogWarning($"Couldn't parse '{words[i + 1]}' as {found.parameters[i].ParameterType.Name} for {found.name}");
                    return;
                }

            object result;
            try { result = found.method.DynamicInvoke(args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return; }
            if (found.method.Method.ReturnType != typeof(void)) Debug.Log("Returned: " + (result ?? "null"));
        }

        /// <summary>
        /// Parsing goes through Convert.ChangeType, plus "1" and "0" for bool, so a parameter of a
        /// type such as Vector3 or GameObject never parses here, while the package has its own
        /// parsers for those.
        /// </summary>
        static bool TryParse(string word, Type type, out object value)
        {
            value = null;
            try
            {
                if (type == typeof(bool) && (word == "1" || word == "0")) value = word == "1";
                else value = Convert.ChangeType(word, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException) { return false; }
        }
    }
}
