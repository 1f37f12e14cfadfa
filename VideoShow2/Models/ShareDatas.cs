/*
 * Holds UI state shared through data binding: mode and colour selections, six Btn flags, nine Pw
 * labels, and activation text and flags. Every setter stores the value and then raises
 * PropertyChanged with the property's name, without comparing it to the old value, so assigning an
 * unchanged value still refreshes the bindings.
 */
using System.ComponentModel;

namespace VideoShow2.Models
{
    public class ShareDatas : INotifyPropertyChanged
    {
        /// <summary>
        /// Selectmode and Teachmode both start at 0, and no range is checked on assignment.
        /// </summary>
        private int _selectmode = 0;
        public int Selectmode
        {
            get { return _selectmode; }
            set { _selectmode = value; this.OnPropertyChanged("Selectmode"); }
        }

        private int _teachmode = 0;
        public int Teachmode
        {
            get { return _teachmode; }
            set { _teachmode = value; this.OnPropertyChanged("Teachmode"); }
        }

        /// <summary>
        /// 0：黑色SelectlineBrush 3：白色 4：黄色 2：红色 1：绿色Brushes.Blue
        /// </summary>
        private int _selectcolor = 3;
        /// <summary>
        /// Starts at 3; the setter accepts any integer, so values outside the documented 0 to 4 are
        /// passed on to the bindings unchecked.
        /// </summary>
        public int Selectcolor
        {
            get { return _selectcolor; }
            set { _selectcolor = value; this.OnPropertyChanged("Selectcolor"); }
        }

        /// <summary>
        /// 显示控制色块
        /// </summary>
        private bool _btn0 = true;
        /// <summary>
        /// Btn0 starts true and Btn1 to Btn5 start false, so initially only the first flag is on;
        /// setting one flag does not clear the others.
        /// </summary>
        public bool Btn0
        {
            get { return _btn0; }
            set { _btn0 = value; this.OnPropertyChanged("Btn0"); }
        }

        private bool _btn1 = false;
        public bool Btn1
        {
            get { return _btn1; }
            set { _btn1 = value; this.OnPropertyChanged("Btn1"); }
        }

        private bool _btn2 = false;
        public bool Btn2
        {
            get { return _btn2; }
            set { _btn2 = value; this.OnPropertyChanged("Btn2"); }
        }

        private bool _btn3 = false;
        public bool Btn3
        {
            get { return _btn3; }
            set { _btn3 = value; this.OnPropertyChanged("Btn3"); }
        }

        private bool _btn4 = false;
        public bool Btn4
        {
            get { return _btn4; }
            set { _btn4 = value; this.OnPropertyChanged("Btn4"); }
        }
        private bool _btn5 = false;
        public bool Btn5
        {
            get { return _btn5; }
            set { _btn5 = value; this.OnPropertyChanged("Btn5"); }
        }



        /// <summary>
        /// PenWith1 字体显示
        /// </summary>
        private string pw1;
        /// <summary>
        /// Pw1 to Pw9 start as null until assigned, so text bound to them shows empty.
        /// </summary>
        public string Pw1
        {
            get { return pw1; }
            set { pw1 = value; this.OnPropertyChanged("Pw1"); }
        }

        private string pw2;
        public string Pw2
        {
            get { return pw2; }
            set { pw2 = value; this.OnPropertyChanged("Pw2"); }
        }

        private string pw3;
        public string Pw3
        {
            get { return pw3; }
            set { pw3 = value; this.OnPropertyChanged("Pw3"); }
        }

        private string pw4;
        public string Pw4
        {
            get { return pw4; }
            set { pw4 = value; this.OnPropertyChanged("Pw4"); }
        }

        private string pw5;
        public string Pw5
        {
            get { return pw5; }
            set { pw5 = value; this.OnPropertyChanged("Pw5"); }
        }

        private string pw6;
        public string Pw6
        {
            get { return pw6; }
            set { pw6 = value; this.OnPropertyChanged("Pw6"); }
        }
        private string pw7;
        public string Pw7
        {
            get { return pw7; }
            set { pw7 = value; this.OnPropertyChanged("Pw7"); }
        }


        private string pw8;
        public string Pw8
        {
            get { return pw8; }
            set { pw8 = value; this.OnPropertyChanged("Pw8"); }
        }

        private string pw9;
        public string Pw9
        {
            get { return pw9; }
            set { pw9 = value; this.OnPropertyChanged("Pw9"); }
        }

        private bool isFirst = false;
        public bool IsFirst
        {
            get { return isFirst; }
            set { isFirst = value; this.OnPropertyChanged("IsFirst"); }
        }

        private string _jihuozhongText;

        public string JihuozhongText
        {
            get { return _jihuozhongText; }
            set { _jihuozhongText = value; OnPropertyChanged("JihuozhongText"); }
        }


        private bool _ischeck = true;

        public bool Ischeck
        {
            get { return _ischeck; }
            set { _ischeck = value; OnPropertyChanged("Ischeck"); }
        }


        #region 通知

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Property names are passed as string literals, so renaming a property without updating
        /// its literal leaves its bindings stale.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
