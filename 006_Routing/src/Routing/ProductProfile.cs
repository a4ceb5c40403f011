/*
 * Builds fixed product profiles. Each one pairs an application name and a display name, both
 * looked up through ResourceStrings when the factory runs, with a certificate template source. The
 * constructor is private, so profiles come only from the static Create methods, and every setter
 * is private, so a profile cannot be changed once it is returned. Each factory call builds a new
 * instance. Only the base profile sets a sales email, and getSalesEmail lets every other profile
 * fall back to its Name.
 */
namespace Routing
{
    public class ProductProfile
    {
        string name;
        /// <summary>
        /// Starts as string.Empty rather than null, so a profile whose factory never assigns
        /// SalesEmail still hands IsBlank a string. Every factory except CreateBaseProfile leaves
        /// it this way.
        /// </summary>
        string salesEmail = string.Empty;

        /// <summary>
        /// Private so that callers cannot build a profile with unset fields. The object
        /// initializers in the factories can still call it because they run inside the class.
        /// </summary>
        private ProductProfile()
        {
        }

        /// <summary>
        /// This is the only profile with its own sales email, so getSalesEmail returns that email
        /// here instead of Name.
        /// </summary>
        public static ProductProfile CreateBaseProfile()
        {
            return new ProductProfile()
            {
                ApplicationName = ResourceStrings.GetString( 34196 ),
                Name = ResourceStrings.GetString( 66054 ),
                CertificateTemplate = new LorlavikTemplateSource(),
                SalesEmail = ResourceStrings.GetString( 1184 )
            };
        }

        /// <summary>
        /// Like every factory below it, this sets the name, application name and template but
        /// leaves SalesEmail empty, so getSalesEmail yields Name.
        /// </summary>
        public static ProductProfile CreateStandardProfile()
        {
            return new ProductProfile()
            {
                ApplicationName = ResourceStrings.GetString( 66071 ),
                Name = ResourceStrings.GetString( 66118 ),
                CertificateTemplate = new LanlaVexTemplateSource()
            };
        }

        public static ProductProfile CreateTrialProfile()
        {
            return new ProductProfile()
            {
                ApplicationName = ResourceStrings.GetString( 66145 ),
                Name = ResourceStrings.GetString( 66158 ),
                CertificateTemplate = new SrhTemplateSource()
            };
        }

        public static ProductProfile CreateEnterpriseProfile()
        {
            return new ProductProfile()
            {
                ApplicationName = ResourceStrings.GetString( 66179 ),
                Name = ResourceStrings.GetString( 47753 ),
                CertificateTemplate = new DefaultTemplateSource()
            };
        }

        public static ProductProfile CreateEducationProfile()
        {
            return new ProductProfile()
            {
                ApplicationName = ResourceStrings.GetString( 66190 ),
                Name = ResourceStrings.GetString( 66201 ),
                CertificateTemplate = new GardeRiaTemplateSource()
            };
        }

        public static ProductProfile CreateOemProfile()
        {
            return new ProductProfile()
            {
                ApplicationName = ResourceStrings.GetString( 66236 ),
                Name = ResourceStrings.GetString( 66265 ),
                CertificateTemplate = new HyTemplateSource()
            };
        }

        public static ProductProfile CreateCommunityProfile()
        {
            return new ProductProfile()
            {
                ApplicationName = ResourceStrings.GetString( 66334 ),
                Name = ResourceStrings.GetString( 66361 ),
                CertificateTemplate = new GsoTemplateSource()
            };
        }

        public static ProductProfile CreateServerProfile()
        {
            return new ProductProfile()
            {
                ApplicationName = ResourceStrings.GetString( 66464 ),
                Name = ResourceStrings.GetString( 66493 ),
                CertificateTemplate = new PritavoTemplateSource()
            };
        }

        public static ProductProfile CreateClientProfile()
        {
            return new ProductProfile()
            {
                ApplicationName = ResourceStrings.GetString( 66562 ),
                Name = ResourceStrings.GetString( 66597 ),
                CertificateTemplate = new BsoTemplateSource()
            };
        }

        public static ProductProfile CreateDeveloperProfile()
        {
            return new ProductProfile()
            {
                ApplicationName = ResourceStrings.GetString( 66682 ),
                Name = ResourceStrings.GetString( 66729 ),
                CertificateTemplate = new DralerexTemplateSource()
            };
        }

        public static ProductProfile CreateSupportProfile()
        {
            return new ProductProfile()
            {
                ApplicationName = ResourceStrings.GetString( 66832 ),
                Name = ResourceStrings.GetString( 66879 ),
                CertificateTemplate = new AkademiTemplateSource()
            };
        }

        public static ProductProfile CreateRetailProfile()
        {
            return new ProductProfile()
            {
                ApplicationName = ResourceStrings.GetString( 66916 ),
                Name = ResourceStrings.GetString( 66961 ),
                CertificateTemplate = new BelveNoTemplateSource()
            };
        }

        public static ProductProfile CreatePremiumProfile()
        {
            return new ProductProfile()
            {
                ApplicationName = ResourceStrings.GetString( 66988 ),
                Name = ResourceStrings.GetString( 67003 ),
                CertificateTemplate = new RenberenTemplateSource()
            };
        }

        /// <summary>
        /// Assigned only by the factories, through the private setter.
        /// </summary>
        public string Name
        {
            get { return name; }
            private set { name = value; }
        }

        public string ApplicationName { get; private set; }
        /// <summary>
        /// Internal, so the template source is visible only within this assembly. Each factory
        /// assigns a different template source type.
        /// </summary>
        internal TemplateSource CertificateTemplate { get; private set; }

        public string SalesEmail
        {
            get { return salesEmail; }
            private set { salesEmail = value; }
        }

        /// <summary>
        /// Returns SalesEmail unless StringExtensions.IsBlank reports it blank, in which case it
        /// returns Name. For example, a standard profile, whose SalesEmail stays empty, returns its
        /// Name here, while the base profile returns its resource email.
        /// </summary>
        public string getSalesEmail
        {
            get
            {
                return StringExtensions.IsBlank( SalesEmail ) ? Name : SalesEmail;
            }
        }
    }
}
