/*
 * Applies the culture encoded in the clicked button's name, saves it to SystemSetting.xml, writes
 * a language byte to the reader, then runs the optional callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Fingerprint.Util;
using System.Globalization;

namespace Fingerprint.PageView
{
    /// <summary>
    /// Interaction logic for LanguageSelectView.xaml
    /// </summary>
    public partial class LanguageSelectView : Window
    {
        private Del _delWork;
        public delegate void Del();

        public LanguageSelectView(Del dwork = null)
        {
            InitializeComponent();
            _delWork = dwork;
        }

        private void BtnLanguageSelect_Click(object sender, RoutedEventArgs e)
        {
            Button _btn = sender as Button;
            // A button named btnLan_zh_CN yields zh-CN; the result must be a valid culture name,
            // or the CultureInfo constructor throws.
            string _resultStr = _btn.Name.Replace("btnLan_","");
            _resultStr = _resultStr.Replace("_", "-");

            CulturesHelper cultures = new CulturesHelper();
            cultures.ChangeCulture(new CultureInfo(_resultStr));

            //存設定值
            XmlHelper _xhelp = new XmlHelper("SystemSetting.xml", false);
            _xhelp._NodePath = "SystenData/Cultures";
            _xhelp.LoadData();
            _xhelp.ModifyLanguage(_resultStr);

            // The reader gets 0 for zh-CN and 1 for every other culture.
            byte _dwLanKind = _resultStr == "zh-CN" ? (byte)0 : (byte)1;
            FPManagerAPIHelper.WriteLanguageInfo(_dwLanKind, 3);

            if (_delWork != null)
            {
                _delWork();
            }
        }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
