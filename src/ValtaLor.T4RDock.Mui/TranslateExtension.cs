using System;
using System.Windows.Markup;

namespace ValtaLor.T4RDock.Mui
{
    /// <summary>
    /// XAML markup extension; the text is resolved each time ProvideValue runs.
    /// </summary>
    public class TranslateExtension : MarkupExtension
    {
        #region private fields

        private string _key;
        private string _defaultValue;
        /// <summary>
        /// Empty by default, so the result is the translation alone unless Postfix is set.
        /// </summary>
        private string _postfix = "";

        #endregion

        /// <summary>
        /// Default value for missing string
        /// </summary>
        [ConstructorArgument("defaultValue")]
        public string DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }

        /// <summary>
        /// empty constructor
        /// </summary>
        public TranslateExtension()
        {
        }

        /// <summary>
        /// constructor for hard-coded strings
        /// </summary>
        /// <param name="key">key/section</param>
        /// <param name="defaultValue">Default value</param>
        public TranslateExtension(string key, string defaultValue)
        {
            _key = key;
            _defaultValue = defaultValue;
        }

        /// <summary>
        /// Key/section for translation
        /// </summary>
        [ConstructorArgument("key")]
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        /// <summary>
        /// can change core version postfix
        /// </summary>
        [ConstructorArgument("postfix")]
        public string Postfix
        {
            get { return _postfix; }
            set { _postfix = value; }
        }

        /// <summary>
        /// Convert translated text to uppercase
        /// </summary>
        public bool ToUpper { get; set; }

        /// <summary>
        /// provide translated value
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <returns>translated text</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // A null DefaultValue selects the key-only lookup. Postfix is appended in both
            // branches, after translation, so it is never itself translated.
            string s = _defaultValue != null ? Ac.Mui.Localization.GetString(_key, _defaultValue) + _postfix : Ac.Mui.Localization.GetString(_key) + _postfix;
            // This runs after the postfix is added, so the postfix is uppercased too. The
            // parameterless ToUpper applies the current culture's casing rules.
            if (ToUpper) s = s.ToUpper();
            return s;
        }
    }
}
