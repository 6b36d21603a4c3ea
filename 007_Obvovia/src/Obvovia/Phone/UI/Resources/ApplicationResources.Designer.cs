namespace Obvovia.Phone.UI.Resources {
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ApplicationResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ApplicationResources() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager, mise en cache, utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Obvovia.Phone.UI.Resources.ApplicationResources", typeof(ApplicationResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Informations.
        /// </summary>
        public static string AboutLabel {
            get {
                return ResourceManager.GetString("AboutLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ajouter un compte.
        /// </summary>
        public static string AddAccountLabel {
            get {
                return ResourceManager.GetString("AddAccountLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Impossible de se connecter à votre service..
        /// </summary>
        public static string AddConnectionError {
            get {
                return ResourceManager.GetString("AddConnectionError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Cloudbox.
        /// </summary>
        public static string ApplicationName {
            get {
                return ResourceManager.GetString("ApplicationName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Cloudbox est une application regroupant vos comptes cloud (Google Drive, DropBox...).
        /// </summary>
        public static string ApplicationPresentation {
            get {
                return ResourceManager.GetString("ApplicationPresentation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à CloudBox &lt;-- Placer le fichier approprié.
        /// </summary>
        public static string ApplicationVersion {
            get {
                return ResourceManager.GetString("ApplicationVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Effacer la sélection.
        /// </summary>
        public static string ClearSelectionLabel {
            get {
                return ResourceManager.GetString("ClearSelectionLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Commentaire.
        /// </summary>
        public static string CommentLabel {
            get {
                return ResourceManager.GetString("CommentLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Attention : une connexion peut être facturée par votre opérateur..
        /// </summary>
        public static string ConnectionChargesMessage {
            get {
                return ResourceManager.GetString("ConnectionChargesMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Cliquer sur le bouton pour se connecter..
        /// </summary>
        public static string ConnectMessage {
            get {
                return ResourceManager.GetString("ConnectMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche l'adresse électronique de contact localisée.
        /// </summary>
        public static string ContactMail {
            get {
                return ResourceManager.GetString("ContactMail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nous contacter.
        /// </summary>
        public static string ContactMailLabel {
            get {
                return ResourceManager.GetString("ContactMailLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur lors du chargement du document..
        /// </summary>
        public static string DocumentLoadError {
            get {
                return ResourceManager.GetString("DocumentLoadError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Feedback &amp; Note.
        /// </summary>
        public static string FeedbackAndRateLabel {
            get {
                return ResourceManager.GetString("FeedbackAndRateLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Accueil.
        /// </summary>
        public static string HomeLabel {
            get {
                return ResourceManager.GetString("HomeLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Aime.
        /// </summary>
        public static string LikeLabel {
            get {
                return ResourceManager.GetString("LikeLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Se déconnecter.
        /// </summary>
        public static string LogOffLabel {
            get {
                return ResourceManager.GetString("LogOffLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Vous n&apos;avez pas de compte rattaché !.
        /// </summary>
        public static string NoLinkedAccountsMessage {
            get {
                return ResourceManager.GetString("NoLinkedAccountsMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Aucun résultat..
        /// </summary>
        public static string NoSearchResultsMessage {
            get {
                return ResourceManager.GetString("NoSearchResultsMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ouvrir le dossier contenant.
        /// </summary>
        public static string OpenContainingFolderLabel {
            get {
                return ResourceManager.GetString("OpenContainingFolderLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Politique de confidentialité.
        /// </summary>
        public static string PrivacyLabel {
            get {
                return ResourceManager.GetString("PrivacyLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à pour en savoir plus.
        /// </summary>
        public static string PrivacyLinkText {
            get {
                return ResourceManager.GetString("PrivacyLinkText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche l'adresse localisée de la politique de confidentialité.
        /// </summary>
        public static string PrivacyLinkUri {
            get {
                return ResourceManager.GetString("PrivacyLinkUri", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Vos données sont sauvegardées en local sur votre téléphone, et ne sont pas envoyés à l&apos;extérieur de votre téléphone.
        /// </summary>
        public static string PrivacyText {
            get {
                return ResourceManager.GetString("PrivacyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Redirection en cours.
        /// </summary>
        public static string RedirectMessage {
            get {
                return ResourceManager.GetString("RedirectMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Supprimer le compte.
        /// </summary>
        public static string RemoveAccountLabel {
            get {
                return ResourceManager.GetString("RemoveAccountLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Voulez-vous supprimer ce compte&quot; ?.
        /// </summary>
        public static string RemoveAccountQuestion {
            get {
                return ResourceManager.GetString("RemoveAccountQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Supprimer les comptes.
        /// </summary>
        public static string RemoveAccountsLabel {
            get {
                return ResourceManager.GetString("RemoveAccountsLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Voulez-vous supprimer ces comptes ?.
        /// </summary>
        public static string RemoveAccountsQuestion {
            get {
                return ResourceManager.GetString("RemoveAccountsQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Une erreur pendant la synchronisation est survenue. Attendez la fin de la synchronisation, et recommencez..
        /// </summary>
        public static string RetryMessage {
            get {
                return ResourceManager.GetString("RetryMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Résultats pour.
        /// </summary>
        public static string SearchResultsFor {
            get {
                return ResourceManager.GetString("SearchResultsFor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à fichier sélectionné.
        /// </summary>
        public static string SelectedItemMessage {
            get {
                return ResourceManager.GetString("SelectedItemMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à fichiers sélectionnés.
        /// </summary>
        public static string SelectedItemsMessage {
            get {
                return ResourceManager.GetString("SelectedItemsMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Impossible de partager ce fichier..
        /// </summary>
        public static string ShareErrorMessage {
            get {
                return ResourceManager.GetString("ShareErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à jour.
        /// </summary>
        public static string TimeSpanDays {
            get {
                return ResourceManager.GetString("TimeSpanDays", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à heure.
        /// </summary>
        public static string TimeSpanHours {
            get {
                return ResourceManager.GetString("TimeSpanHours", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à minute.
        /// </summary>
        public static string TimeSpanMinutes {
            get {
                return ResourceManager.GetString("TimeSpanMinutes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à mois.
        /// </summary>
        public static string TimeSpanMonths {
            get {
                return ResourceManager.GetString("TimeSpanMonths", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à seconde.
        /// </summary>
        public static string TimeSpanSeconds {
            get {
                return ResourceManager.GetString("TimeSpanSeconds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à semaine.
        /// </summary>
        public static string TimeSpanWeeks {
            get {
                return ResourceManager.GetString("TimeSpanWeeks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à an.
        /// </summary>
        public static string TimeSpanYears {
            get {
                return ResourceManager.GetString("TimeSpanYears", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Votre requête est trop courte..
        /// </summary>
        public static string TooShortQueryMessage {
            get {
                return ResourceManager.GetString("TooShortQueryMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche le nom localisé du site web.
        /// </summary>
        public static string Website {
            get {
                return ResourceManager.GetString("Website", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Site.
        /// </summary>
        public static string WebsiteLabel {
            get {
                return ResourceManager.GetString("WebsiteLabel", resourceCulture);
            }
        }
    }
}
