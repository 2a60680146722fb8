namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// The seller's answer to a parts ad: as for a car, with the names of the parts sold, one a
    /// line, under the ad's text.
    /// </summary>
    public class NewspaperPartsDialog : NewspaperCarDialog
    {
        public override void SetAd(string sellerName, Ad ad)
        {
            base.SetAd(sellerName, ad);
            foreach (string item in ad.items)
            {
                msgText.text += "\n- " + I18nExtension.i18n("vcomp.name." + item);
            }
        }
    }
}
