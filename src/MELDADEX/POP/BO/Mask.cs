/*
 * Stores mask settings as plain get/set properties over private fields, with no validation,
 * derived values or links between properties.
 */
using System;

namespace MELDADEX.POP.BO
{
	public class Mask
	{
		/// <summary>
		/// Leaves every field at its declared default.
		/// </summary>
		public	Mask()
		{
		}

        public string SQLFormat
        {
            get{return _sqlFormat;}
            set{ _sqlFormat = value;}
        }

        public int PreLength
        {
            get { return _preLength; }
            set { _preLength = value; }
        }

        public int SuffLength
        {
            get { return _suffLength; }
            set { _suffLength = value; }
        }

		public int Type
		{
			set{_type = value;}
			get{return _type;}
		}

		public long StartNo
		{
			set{_startNo = value;}
			get{return _startNo;}
		}

		public string MaskS
		{
			set{_mask = value;}
			get{return _mask;}
		}

		public string Seperator
		{
			set{sep = value;}
			get{return sep;}
		}

		public string Constant1
		{
			set{con1 = value;}
			get{return con1;}
		}

		public string Constant2
		{
			set{con2 = value;}
			get{return con2;}
		}

		public string Constant3
		{
			set{con3 = value;}
			get{return con3;}
		}

		/// <summary>
		/// Strings start empty and numbers start at zero, so a property read before any assignment
		/// never returns null.
		/// </summary>
		private int _type=0;
		private long _startNo=0;
		private	string _mask = "";
		private	string sep = "";
		private string con1 = "";
		private string con3 = "";
		private string con2 = "";
        private int _preLength = 0;
        private int _suffLength = 0;
        private string _sqlFormat = "";
	}
}
