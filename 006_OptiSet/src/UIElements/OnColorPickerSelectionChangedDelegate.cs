using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace OptiSet.UIElements
{
    /// <summary>
    /// Delegate on Items changed in Combo Box.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="newColor"></param>
    public delegate void OnColorPickerSelectionChangedDelegate(object sender, SolidColorBrush newColor);
}
