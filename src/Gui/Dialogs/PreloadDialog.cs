/*
 * Shows an indefinite progress dialog while a photo cache finishes or while chosen preference
 * groups load. Every Show overload creates the dialog with OnProgress as its work callback and
 * passes the cache or the property flags to Run as context. OnProgress picks its branch by the
 * context's type. The parameterless Show requests all properties, and the flags overload skips the
 * dialog when those properties are already loaded.
 */
using System;
using Fenrinix.Core;
using Fenrinix.Core.Utils;

namespace Fenrinix.Gui.Dialogs
{
    public class PreloadDialog
    {
        public static void Show()
        {
            Show(Preferences.Properties.All);
        }

        public static void Show(PhotoCache cache)
        {
            // A null cache shows no dialog at all.
            if (cache != null) {
                ProgressDialog dialog = ProgressDialog.CreateIndefinite(new ProgressHandler(OnProgress));
                dialog.InfoText = Localized.String["Loading.Info"];
                dialog.InfoImage = ProgressDialog.GenericImage;
                dialog.Run(cache);
            }
        }

        public static void Show(Preferences.Properties properties)
        {
            // No dialog appears when every requested group is already loaded.
            if (!Preferences.Current.IsLoaded(properties)) {
                ProgressDialog dialog = ProgressDialog.CreateIndefinite(new ProgressHandler(OnProgress));
                dialog.InfoText = Localized.String["Loading.Info"];
                dialog.InfoImage = ProgressDialog.GenericImage;
                dialog.Run(properties);
            }
        }
        
        /// <summary>
        /// Any context that is not a PhotoCache is cast to Preferences.Properties, so passing
        /// another type throws InvalidCastException.
        /// </summary>
        public static void OnProgress(ProgressDialog dialog, Object contextInfo)
        {
            if (contextInfo is PhotoCache)
            {
                PhotoCache cache = (PhotoCache)contextInfo;
                cache.BlockUntilDone();
            }
            else
            {
                Preferences.Properties properties = (Preferences.Properties)contextInfo;
                Preferences preferences = Preferences.Current;
    
    			// Each flag is tested as a separate bit, in the order backgrounds, effects, fonts,
    			// layouts, templates, order, products. For Fonts | Layouts only the fonts and
    			// layouts blocks run, and the dialog text changes in that order.
    			if ((properties & Preferences.Properties.Backgrounds) != 0) {
    			    dialog.InfoText = Localized.String["LoadingBackgrounds.Info"];
                    // Only the property read matters here; its value is kept just for the null
                    // check that decides whether to log.
                    Object loaded = preferences.Backgrounds;
                    if  (loaded != null)
                        Log.Debug("Loaded backgrounds");
                }
    			
    			if ((properties & Preferences.Properties.Effects) != 0) {
    			    dialog.InfoText = Localized.String["LoadingEffects.Info"];
                    Object loaded = preferences.Effects;
                    if  (loaded != null)
                        Log.Debug("Loaded effects");
                }
    			
    			if ((properties & Preferences.Properties.Fonts) != 0) {
    			    dialog.InfoText = Localized.String["LoadingFonts.Info"];
                    Object loaded = preferences.FontManager;
                    if  (loaded != null)
                        Log.Debug("Loaded fonts");
                }
    			
    			if ((properties & Preferences.Properties.Layouts) != 0) {
    			    dialog.InfoText = Localized.String["LoadingLayouts.Info"];
                    Object loaded = preferences.Layouts;
                    if  (loaded != null)
                        Log.Debug("Loaded layouts");
                }
    			
    			if ((properties & Preferences.Properties.Templates) != 0) {
    			    dialog.InfoText = Localized.String["LoadingTemplates.Info"];
                    Object loaded = preferences.Templates;
                    if  (loaded != null)
                        Log.Debug("Loaded templates");
                }
    			
    			if ((properties & Preferences.Properties.Order) != 0) {
    			    dialog.InfoText = Localized.String["LoadingOrder.Info"];
                    Object loaded = preferences.Order;
                    if  (loaded != null)
                        Log.Debug("Loaded order");
                }
    			
    			if ((properties & Preferences.Properties.Products) != 0) {
    			    dialog.InfoText = Localized.String["LoadingProducts.Info"];
                    Object loaded = preferences.Products;
                    if  (loaded != null)
                        Log.Debug("Loaded products");
                }
                
            }
        }
    }
}
