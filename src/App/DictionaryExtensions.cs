/*
 * Turns a string-keyed dictionary into text for display or logging. One method joins the entries
 * into a single string. The other builds a new dictionary whose values are JSON text, running on
 * the WPF dispatcher thread when called from another thread and inline otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Newtonsoft.Json;

namespace App
{
    internal static class DictionaryExtensions
    {
        // Расширение для получения текстового представления объекта Dictionary
        internal static string ToFormattedString(this IDictionary<string, object> data)
        {
            // Each entry becomes a line "key : value,", then the last line break is trimmed and a
            // period is appended, so {a=1, b=2} gives "a : 1," newline "b : 2,." and an empty
            // dictionary gives just ".".
            StringBuilder stringBuilder = new StringBuilder();
            foreach (KeyValuePair<string, object> keyValuePair in data)
                stringBuilder.AppendLine(string.Format("{0} : {1},", keyValuePair.Key, keyValuePair.Value));
            if (stringBuilder.Length > 0)
                stringBuilder.Length -= Environment.NewLine.Length;
            stringBuilder.Append(".");
            return stringBuilder.ToString();
        }

        // Сериализация сложной модели в строку
        internal static IDictionary<string, object> SerializeAllValues(
          this IDictionary<string, object> data)
        {
            Dictionary<string, object> output = new Dictionary<string, object>();
            if (data != null && data.Count > 0)
            {
                // Each output key joins the value's runtime type name and the original key, so key
                // Count with value 5 becomes "System.Int32 Count" mapped to "5", and a null value
                // becomes "UnknownType Count" mapped to "NULL"; a serialization error stores its
                // message for that entry instead of stopping the loop.
                Action action = () =>
                {
                    foreach (KeyValuePair<string, object> keyValuePair in data)
                    {
                        string key = "UnknownType";
                        string str = keyValuePair.Key;
                        if (keyValuePair.Value != null)
                            key = keyValuePair.Value.GetType()?.ToString();
                        try
                        {
                            output.Add(key + " " + str, keyValuePair.Value != null ? JsonConvert.SerializeObject(keyValuePair.Value, Formatting.Indented, new JsonSerializerSettings()
                            {
                                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                                PreserveReferencesHandling = PreserveReferencesHandling.Objects
                            }) : "NULL");
                        }
                        catch (Exception ex)
                        {
                            output.Add(key + " " + str, "Couldn't collect data. Error message:" + ex.Message);
                        }
                    }
                };
                bool flag = false;
                try
                {
                    // Invoke blocks until the loop has finished on the dispatcher thread; if the
                    // caller is already on that thread, or anything here throws, flag stays false
                    // and the loop runs on the calling thread.
                    if (!Application.Current.Dispatcher.CheckAccess())
                    {
                        Application.Current.Dispatcher.Invoke(action);
                        flag = true;
                    }
                }
                catch
                {
                }
                if (!flag)
                    action();
            }
            return output;
        }
    }
}
