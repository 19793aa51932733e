using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using HIDBootLoader;

namespace HIDBootLoader.Tests
{
    /// <summary>Starts the real Form1 from the test output folder and reaches its members.</summary>
    internal static class FormHost
    {
        public static Form1 Start()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Form1 form = new Form1();
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static T Get<T>(object target, string name)
        {
            Type type = target as Type ?? target.GetType();
            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            return (T)field.GetValue(target is Type ? null : target);
        }

        public static void Set(object target, string name, object value)
        {
            Type type = target as Type ?? target.GetType();
            type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target is Type ? null : target, value);
        }

        public static object Call(object target, string name, params object[] args)
        {
            Type type = target as Type ?? target.GetType();
            return type.GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target is Type ? null : target, args);
        }

        public static void Click(Form1 form, string button)
        {
            Get<Button>(form, button).PerformClick();
            Application.DoEvents();
        }
    }
}
