/*
 * Keeps one permutation per dimension count, mapping each displayed axis to a stored dimension;
 * row X-1 of _markup serves an X-dimension matrix. Dimension2 and Dimension3 encode the two- and
 * three-dimension rows as small codes, which Init reads from a two-character string and ToString
 * writes back.
 */
using MELDADEX.RMSPOP.Common;

namespace MELDADEX.POP.BO
{
    public class horMatrixLayout
    {
        int[,] _markup=new int[3,3];

        /// <summary>
        /// Every row starts as the identity 0,1,2, so each axis shows its own dimension.
        /// </summary>
        public horMatrixLayout()
        {
            for(int l=0;l<3;l++)
                for(int i=0;i<3;i++)
                    _markup[l,i]=i;
        }

        /// <summary>
        /// X is the dimension count and must be 1 to 3; Y is the displayed axis.
        /// </summary>
        public int GetPos(int X, int Y)
        {
            return _markup[X-1,Y];
        }

        /// <summary>
        /// Reads 1 only for the swapped pair 1,0; any other state reads as 0. Setting a value other
        /// than 0 or 1 changes nothing.
        /// </summary>
        public int Dimension2
        {
            get
            {
                if(_markup[1,0]==1 && _markup[1,1]==0)
                    return 1;
                else
                    return 0;
            }
            set
            {
                switch(value) 
                {
                    case 1:  _markup[1,0]=1; _markup[1,1]=0; break;
                    case 0:  _markup[1,0]=0; _markup[1,1]=1; break;
                }
            }
        }

        /// <summary>
        /// Code 0 is the identity and codes 1 to 5 are the other orderings of 0,1,2. For example,
        /// code 3 maps axes 0,1,2 to dimensions 1,0,2.
        /// </summary>
        public int Dimension3
        {
            get
            {
                if(_markup[2,0]==0 && _markup[2,1]==2 && _markup[2,2]==1)
                    return 1;
                else
                if(_markup[2,0]==1 && _markup[2,1]==2 && _markup[2,2]==0)
                    return 2;
                else
                if(_markup[2,0]==1 && _markup[2,1]==0 && _markup[2,2]==2)
                    return 3;
                else
                if(_markup[2,0]==2 && _markup[2,1]==0 && _markup[2,2]==1)
                    return 4;
                else
                if(_markup[2,0]==2 && _markup[2,1]==1 && _markup[2,2]==0)
                    return 5;
                else
                    return 0;
            }

            set
            {
                switch(value) 
                {
                    case 1: _markup[2,0]=0; _markup[2,1]=2; _markup[2,2]=1; break;
                    case 2: _markup[2,0]=1; _markup[2,1]=2; _markup[2,2]=0; break;
                    case 3: _markup[2,0]=1; _markup[2,1]=0; _markup[2,2]=2; break;
                    case 4: _markup[2,0]=2; _markup[2,1]=0; _markup[2,2]=1; break;
                    case 5: _markup[2,0]=2; _markup[2,1]=1; _markup[2,2]=0; break;
                    case 0: _markup[2,0]=0; _markup[2,1]=1; _markup[2,2]=2; break;
                }
            }
        }

        /// <summary>
        /// Swaps val with the value at Y inside row X-1, so the row stays a permutation, and
        /// returns val's old position. It returns -1 if val is out of range or already at Y. For
        /// example, row 0,1,2 with Y=0 and val=2 becomes 2,1,0 and returns 2.
        /// </summary>
        public int SetPos(int X, int Y, int val)
        {
            bool ok;

            if(val < 0 || val > 2)
                return -1;

            if(_markup[X-1,Y] == val)
                return -1;

            ok=false;

            for(int i=0;i<3;i++)
                if(_markup[X-1,i] == val)
                {
                    ok=true;
                    break;
                }

            if(!ok)
                return -1;

            int pos=0;

            while(pos<3 && _markup[X-1,pos] != val)
                pos++;

            int dim=_markup[X-1,Y];

            _markup[X-1,Y]  =val;
            _markup[X-1,pos]=dim;

            return pos;
        }

        public void Init(string layout)
        {
            // A null string or one shorter than two characters leaves the layout unchanged.
            if(layout==null || layout.Length < 2)
                return;

            Dimension2=Convertor.TextToNumber(layout[0].ToString());
            Dimension3=Convertor.TextToNumber(layout[1].ToString());
        }
        
        /// <summary>
        /// Writes the two codes side by side, so Dimension2 1 and Dimension3 2 give "12".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}{1}", Dimension2, Dimension3);
        }
    }
}
