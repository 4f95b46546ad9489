/*
 * Popup that displays the given nutritional entries in a collection view.
 */
using System.Collections.Generic;
using SelsaRio.Classes;

namespace SelsaRio.Pages.PopUps;

public partial class NutricionalInfoPopUp
{
    public NutricionalInfoPopUp(List<NutricionalInfoDataTemplate> nutricionalInfoList)
    {
        // Must run first so the named collection view exists before its items are set.
        InitializeComponent();

        NutricionalInformation_CollectionView.ItemsSource = nutricionalInfoList;
    }
}
