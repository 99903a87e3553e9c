/*
 * Lets the user pick a multirotor frame layout from a grid of twelve cells, then sends the
 * matching motor mixing row and the motor bias into the parameter structure. One index, framenum,
 * ties these together. A click on a cell sets it, or ShowParameter sets it from stored data. It
 * places the red selection marker over glist[framenum], and GetParameter copies row framenum of
 * the mixing table into MotorMixMap. A separate black marker follows the mouse. GetParameter also
 * sets MotorTestRequrest from the test button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using RendaRo;

namespace FlightTools_V2
{
    /// <summary>
    /// Page_frame.xaml 的交互逻辑
    /// </summary>
    public partial class Page_frame : Page
    {
        /// <summary>
        /// Selected frame, from 0 to 11. It indexes both glist and the rows of the mixing table.
        /// </summary>
        private byte  framenum = 0;
        /// <summary>
        /// Set to the chosen motor index if the test button is held when GetParameter runs, and
        /// back to 100 otherwise.
        /// </summary>
        public byte MotorTestRequrest = 100;

        public Page_frame()
        {
            InitializeComponent();

            // Order must match the table rows in GetParameter: cell fN sits at index N-1.
            glist = new Grid[]{ f1, f2, f3, f4, f5, f6, f7, f8, f9, f10, f11, f12 };
        }
        private Grid[] glist;


        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            // Moves the black hover marker onto the cell under the mouse by copying that cell's
            // row and column.
            Grid_SelBoard_black.SetValue(Grid.RowProperty, ((Grid)sender).GetValue(Grid.RowProperty));
            Grid_SelBoard_black.SetValue(Grid.ColumnProperty, ((Grid)sender).GetValue(Grid.ColumnProperty));
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The click comes from an image inside a cell. The parent grid's name, such as "f7",
            // gives framenum 6 once the first character is dropped and one is subtracted.
            Grid g = (Grid)System.Windows.Media.VisualTreeHelper.GetParent((System.Windows.UIElement)sender);

            framenum = (byte)(Convert.ToInt32(g.Name.Substring(1)) - 1);

            g = glist[framenum];

            Grid_SelBoard_red.SetValue(Grid.RowProperty, g.GetValue(Grid.RowProperty));
            Grid_SelBoard_red.SetValue(Grid.ColumnProperty, g.GetValue(Grid.ColumnProperty));
        }
        public void ShowParameter(bool SaveReq, ref SGlobalVariable.tSimpleFcParameter par, ref SGlobalVariable.tSimpleFcParameter pCom)
        {
            if (SaveReq) return;
            s_is.Value = par.ParVar.MotorBias;
            framenum = par.ParVar.FrameNum;
            // The stored FrameNum must be from 0 to 11 to index glist.
            Grid g = glist[framenum];
            Grid_SelBoard_red.SetValue(Grid.RowProperty, g.GetValue(Grid.RowProperty));
            Grid_SelBoard_red.SetValue(Grid.ColumnProperty, g.GetValue(Grid.ColumnProperty));
            
        }
        public void GetParameter(bool SaveReq, ref SGlobalVariable.tSimpleFcParameter par, ref SGlobalVariable.tSimpleFcParameter pCom)
        {
            // One row for each frame cell, in glist order, with 32 signed values per row; the
            // trailing comments label each row's frame type. Reordering rows changes which mix a
            // cell sends.
            sbyte[,] mma ={{-100,100,100,-100,0,0,0,0, //四轴1
                             -100,-100,100,100,0,0,0,0,
                              100,-100,100,-100,0,0,0,0,
                              100,100,100,100,0,0,0,0},
                               {-100,0,100,0,0,0,0,0,   //四轴X
                                   0,-100,0,100,0,0,0,0,
                                   100,-100,100,-100,0,0,0,0,
                                   100,100,100,100,0,0,0,0},
                              {-100,0,100,100,0,-100,0,0,  //六轴1
                               -100,-100,-100,100,100,100,0,0,
                                100,-100,100,-100,100,-100,0,0,
                                100,100,100,100,100,100,0,0},
                              {-100,-100,100,100,100,-100,0,0, //六轴X
                                0,-100,-100,0,100,100,0,0,
                                100,-100,100,-100,100,-100,0,0,
                                100,100,100,100,100,100,0,0},
                              {-50,100,-50,-50,100,-50,0,0,     //六轴H
                                -50,0,50,-50,0,50,0,0,
                                100,100,100,-100,-100,-100,0,0,
                                100,100,100,100,100,100,0,0},
                              {-100,-100,0,100,100,100,0,-100,   //八轴1
                               0,-100,-100,-100,0,100,100,100,
                               100,-100,100,-100,100,-100,100,-100,
                               100,100,100,100,100,100,100,100},
                              {-100,0,0,-100,-100,0,0,-100, //八轴X
                               0,-100,-100,0,0,100,100,0,
                               100,-100,100,-100,100,-100,100,-100,
                               100,100,100,100,100,100,100,100},
                              {-100,100,100,-100,-100,100,100,-100,//八轴H
                               -100,-100,100,100,-100,-100,100,100,
                               100,-100,100,-100,-100,100,-100,100,
                               100,100,100,100,100,100,100,100},
                              {-100,-100,100,100,0,0,0,0,       //Y6——1 底朝上
                               100,-100,-100,100,0,0,0,0,
                               -100,100,-100,100,0,0,0,0,
                               100,100,100,100,0,0,0,0},
                              {-100,-100,0,100,100,0,0,0,  //Y6——2 底朝上
                               100,-100,-100,-100,100,100,0,0,
                               -100,100,-100,100,-100,100,0,0,
                               100,100,100,100,100,100,0,0},
                              {-100,-100,0,0,100,100,0,0,  //Y6—— X型 底朝上
                                 0,0,-100,-100,0,0,100,100,
                                 -100,100,-100,100,-100,100,-100,100,
                                 100,100,100,100,100,100,100,100},
                               {-100,-100,100,100,-100,-100,100,100, //双轴
                                100,-100,-100,100,100,-100,-100,100,
                                -100,100,-100,100,100,-100,100,-100,
                                100,100,100,100,100,100,100,100},
                              };
            par.ParVar.MotorBias = (byte)s_is.Value;
            par.ParVar.FrameNum = framenum;
            // Copies all 32 values of the selected row, so MotorMixMap must hold at least 32
            // entries.
            for (int i = 0; i < 32; i++) par.ParVar.MotorMixMap[i] = mma[framenum, i];

            // IsPressed is true only while the button is held down at the moment GetParameter
            // runs.
            if (btn_test.IsPressed)
                MotorTestRequrest = (byte)(CB_MotSel.SelectedIndex );
            else MotorTestRequrest = 100;
        }

        private void Button_Click_Test(object sender, RoutedEventArgs e)
        {

        }
      
    }
}
