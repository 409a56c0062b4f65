/*
 * Describes the entries of a navigation menu. Each concrete subclass of OptionItem names the page
 * type to open through TargetType and may override the Title and Icon shown for it. Where a
 * subclass leaves these out, the abstract base derives Title from the class name and Icon from
 * Title, so a subclass's name and title decide its default icon file. IconSource and ImageSource
 * turn the icon file name into a Xamarin.Forms image. Params carries extra objects with an entry
 * and is set here only by CompanionDetailOptionItem. Several entries share one target type, so
 * TargetType alone does not tell them apart.
 */
using CRM.Helpers.Models;
using CRM.Pages;
using CRM.ViewModels;
using System;


namespace CRM
{
    /// <summary>
    /// The Title override replaces the name-derived default, which would be "GalleryView". Icon is
    /// not overridden, so the base derives it from this title: "Prescriptions" lowercased with the
    /// trailing 's' trimmed gives "prescription.png".
    /// </summary>
    public class GalleryViewOptionItem : OptionItem
    {
        public override string Title
        {
            get { return "Prescriptions"; }
        }

        public override Type TargetType
        {
            get { return typeof(GalleryView); }
        }
    }

    /// <summary>
    /// Uses both defaults. Title becomes "Dashboard" by cutting the ten-character "OptionItem"
    /// suffix off the class name, and Icon becomes "dashboard.png".
    /// </summary>
    public class DashboardOptionItem : OptionItem
    {
        public override Type TargetType
        {
            get { return typeof(Dashboard); }
        }
    }

    public class FreshOrderOptionItem : OptionItem
    {
        public override string Icon
        {
            get
            {
                return "addorder.png";
            }
        }

        public override string Title
        {
            get
            {
                return "Fresh Order";
            }
        }

        public override Type TargetType
        {
            get { return typeof(FreshOrder); }
        }
    }
    /// <summary>
    /// Catalog, Scheme, AlvoTor and ReportNewProduct all return "druginfo.png", so an icon file
    /// does not identify a single entry.
    /// </summary>
    public class CatalogOptionItem : OptionItem
    {    
        public override string Icon
        {
            get
            {
                return "druginfo.png";
            }
        }

        public override string Title
        {
            get
            {
                return "Our Catalog";
            }
        }

        public override Type TargetType
        {
            get { return typeof(Catalog); }
        }
    }
    public class SchemeOptionItem : OptionItem
    {
        public override string Icon
        {
            get
            {
                return "druginfo.png";
            }
        }

        public override string Title
        {
            get
            {
                return "Scheme Offers";
            }
        }

        public override Type TargetType
        {
            get { return typeof(SchemeOffers); }
        }
    }
    /// <summary>
    /// Only Title is overridden, so the default Icon is built from it as typed, space included:
    /// "Order Preview" gives "order preview.png".
    /// </summary>
    public class OrderPreviewOptionItem : OptionItem
    {
        public override string Title
        {
            get
            {
                return "Order Preview";
            }
        }

        public override Type TargetType
        {
            get { return typeof(OrderPreview); }
        }
    }

    /// <summary>
    /// Title falls back to the class name and gives "Orders". The Icon override supplies
    /// "orders.png" directly, where the derived value would have been "order.png".
    /// </summary>
    public class OrdersOptionItem : OptionItem
    {
        public override string Icon
        {
            get { return "orders.png"; }
        }

        public override Type TargetType
        {
            get { return typeof(Orders); }
        }
    }

    public class OrderDetailOptionItem : OptionItem
    {
        public override string Icon
        {
            get { return "orders.png"; }
        }

        public override string Title
        {
            get
            {
                return "Order Detail";
            }
        }

        public override Type TargetType
        {
            get { return typeof(OrderDetail); }
        }
    }

    /// <summary>
    /// The default Title is "Invoices". The explicit icon replaces the derived "invoice.png".
    /// </summary>
    public class InvoicesOptionItem : OptionItem
    {
        public override string Icon
        {
            get
            {
                return "invoices.png";
            }
        }
        public override Type TargetType
        {
            get { return typeof(Invoices); }
        }
    }

    public class InvoiceDetailOptionItem : OptionItem
    {
        public override string Icon
        {
            get
            {
                return "invoices.png";
            }
        }

        public override string Title
        {
            get
            {
                return "Invoice Detail";
            }
        }

        public override Type TargetType
        {
            get { return typeof(InvoiceDetail); }
        }
    }

    public class PaymentOptionItem : OptionItem
    {
        public override string Icon
        {
            get
            {
                return "payment.png";
            }
        }

        public override string Title
        {
            get
            {
                return "Payments";
            }
        }

        public override Type TargetType
        {
            get { return typeof(Payments); }
        }
    }

    public class ReceiptOptionItem : OptionItem
    {
        public override string Icon
        {
            get
            {
                return "payment.png";
            }
        }

        public override string Title
        {
            get
            {
                return "Receipts";
            }
        }

        public override Type TargetType
        {
            get { return typeof(Receipts); }
        }
    }

    public class OutstandingOptionItem : OptionItem
    {
        public override string Icon
        {
            get
            {
                return "receivable4.png";
            }
        }

        public override string Title
        {
            get
            {
                return "Outstanding";
            }
        }

        public override Type TargetType
        {
            get { return typeof(Pages.Outstanding); }
        }
    }

    /// <summary>
    /// The title "A/c Ledger" is shown as written. Because Icon is overridden, its slash never
    /// reaches a derived file name.
    /// </summary>
    public class LedgerOptionItem : OptionItem
    {
        public override string Icon
        {
            get
            {
                return "receipt.png";
            }
        }

        public override string Title
        {
            get
            {
                return "A/c Ledger";
            }
        }

        public override Type TargetType
        {
            get { return typeof(Pages.Ledger); }
        }
    }

    public class PaymentOutOptionItem : OptionItem
    {
        public override string Icon
        {
            get
            {
                return "payment.png";
            }
        }

        public override string Title
        {
            get
            {
                return "Make Payment";
            }
        }

        public override Type TargetType
        {
            get { return typeof(MakePayment); }
        }
    }

    public class PaymentAccountSetupOptionItem : OptionItem
    {
        public override string Icon
        {
            get
            {
                return "payment.png";
            }
        }

        public override string Title
        {
            get
            {
                return "Payment Account Setup";
            }
        }

        public override Type TargetType
        {
            get { return typeof(PaymentAccountSetup); }
        }
    }

    public class UPIPaymentAccountSetupOptionItem : OptionItem
    {
        public override string Icon
        {
            get
            {
                return "payment.png";
            }
        }

        public override string Title
        {
            get
            {
                return "UPI Account Setup";
            }
        }

        public override Type TargetType
        {
            get { return typeof(UPIPaymentAccountSetup); }
        }
    }

    public class ReceiptAccountSetupOptionItem : OptionItem
    {
        public override string Icon
        {
            get
            {
                return "payment.png";
            }
        }

        public override string Title
        {
            get
            {
                return "UPI Account Setup";
            }
        }

        public override Type TargetType
        {
            get { return typeof(ReceiptAccountSetup); }
        }
    }

    public class ProductAvailabilityOptionItem : OptionItem
    {
        public override string Icon
        {
            get
            {
                return "search2.png";
            }
        }

        public override string Title
        {
            get
            {
                return "Product Availability";
            }
        }

        public override Type TargetType
        {
            get { return typeof(ProductAvailability); }
        }
    }

    public class BouncedProductsOptionItem : OptionItem
    {
        public override string Icon
        {
            get
            {
                return "search2.png";
            }
        }

        public override string Title
        {
            get
            {
                return "Bounced Products";
            }
        }

        public override Type TargetType
        {
            get { return typeof(BouncedProducts); }
        }
    }

    public class AlvoTorOptionItem : OptionItem
    {
        public override string Icon
        {
            get { return "druginfo.png"; }
        }

        public override string Title
        {
            get
            {
                return "AlvoTor";
            }
        }

        public override Type TargetType
        {
            get { return typeof(AlvoTor); }
        }
    }

    public class MyProfileOptionItem : OptionItem
    {
        public override string Icon
        {
            get
            {
                return "profile1.png";
            }
        }

        public override string Title
        {
            get
            {
                return "My Profile";
            }
        }
        public override Type TargetType
        {
            get { return typeof(MyProfile); }
        }
    }

    public class ReportNewProductOptionItem : OptionItem
    {
        public override string Icon
        {
            get
            {
                return "druginfo.png";
            }
        }

        public override string Title
        {
            get
            {
                return "Report New Product";
            }
        }

        public override Type TargetType
        {
            get { return typeof(ReportNewProduct); }
        }
    }

    /// <summary>
    /// Opens the Miscellaneous page, which NotificationsOptionItem and AboutOptionItem also target.
    /// This entry differs from them only by its "Backup &amp; Email" title and its icon.
    /// </summary>
    public class BackupOptionItem : OptionItem
    {
        public override string Icon
        {
            get
            {
                return "backup.png";
            }
        }

        public override string Title
        {
            get
            {
                return "Backup & Email";
            }
        }

        public override Type TargetType
        {
            get { return typeof(Miscellaneous); }
        }
    }

    /// <summary>
    /// Title falls back to "Notifications" from the class name, while the icon is set directly.
    /// </summary>
    public class NotificationsOptionItem : OptionItem
    {
        public override string Icon
        {
            get
            {
                return "notifications.png";
            }
        }

        public override Type TargetType
        {
            get { return typeof(Miscellaneous); }
        }
    }

    public class MyCompanionsOptionItem : OptionItem
    {
        public override string Icon
        {
            get { return "performance.png"; }
        }

        public override string Title
        {
            get
            {
                return "Companions";
            }
        }

        public override Type TargetType
        {
            get { return typeof(MyCompanions); }
        }
    }

    public class DeliveriesOutboundOptionItem : OptionItem
    {
        public override string Icon
        {
            get { return "focusedproduct.png"; }
        }

        public override string Title
        {
            get
            {
                return "Deliveries";
            }
        }
        public override Type TargetType
        {
            get { return typeof(DeliveriesOutbound); }
        }
    }

    public class DeliveriesOutboundResourceOptionItem : OptionItem
    {
        public override string Icon
        {
            get { return "focusedproduct.png"; }
        }

        public override string Title
        {
            get
            {
                return "Deliveries";
            }
        }

        public override Type TargetType
        {
            get { return typeof(DeliveriesOutboundResource); }
        }
    }

    /// <summary>
    /// The only entry here whose Title can be changed after creation. The base setter discards
    /// assigned values, so this override stores them in _title instead.
    /// </summary>
    public class DeliveriesDetailOptionItem : OptionItem
    {
        public override string Icon
        {
            get { return "focusedproduct.png"; }
        }

        /// <summary>
        /// Holds the current title, which starts as "Deliveries" until a caller assigns another.
        /// </summary>
        string _title = "Deliveries";

        /// <summary>
        /// Because Icon is overridden above, a new title changes only the displayed text, not the
        /// icon file.
        /// </summary>
        public override string Title { get { return _title; } set { _title = value; } }

        public override Type TargetType
        {
            get { return typeof(DeliveriesDetail); }
        }
    }

    public class DeliveryDetailOptionItem : OptionItem
    {
        public override string Icon
        {
            get { return "focusedproduct.png"; }
        }

        public override string Title
        {
            get
            {
                return "Delivery";
            }
        }

        public override Type TargetType
        {
            get { return typeof(DeliveryDetail); }
        }
    }

    public class DeliveriesInboundOptionItem : OptionItem
    {
        public override string Icon
        {
            get { return "focusedproduct.png"; }
        }

        public override string Title
        {
            get
            {
                return "Deliveries";
            }
        }

        public override Type TargetType
        {
            get { return typeof(DeliveriesInbound); }
        }
    }

    /// <summary>
    /// Needs a MyCompanionsViewModel at construction, and it is the only entry in this set that
    /// fills Params.
    /// </summary>
    public class CompanionDetailOptionItem : OptionItem
    {
        public CompanionDetailOptionItem(MyCompanionsViewModel vm)
        {
            // Wraps the view model as the single element of Params, so any reader of Params finds
            // it at index 0.
            Params = new object[] { vm };
        }

        public override string Icon
        {
            get { return "performance.png"; }
        }

        public override string Title
        {
            get
            {
                return "Companion Detail";
            }
        }

        public override Type TargetType
        {
            get { return typeof(CompanionDetail); }
        }
    }

    public class PrescriptionOptionItem : OptionItem
    {
        public override string Icon
        {
            get
            {
                return "order.png";
            }
        }

        public override string Title
        {
            get
            {
                return "Prescriptions";
            }
        }

        public override Type TargetType
        {
            get { return typeof(Prescriptions); }
        }
    }

    public class PrescriptionPreviewOptionItem : OptionItem
    {
        public override string Icon
        {
            get
            {
                return "order.png";
            }
        }

        public override string Title
        {
            get
            {
                return "Prescription Preview";
            }
        }

        public override Type TargetType
        {
            get { return typeof(PrescriptionPreview); }
        }
    }

    /// <summary>
    /// Title defaults to "Settings" from the class name. The icon is set directly to the same file
    /// the companion entries use.
    /// </summary>
    public class SettingsOptionItem : OptionItem
    {
        public override string Icon
        {
            get { return "performance.png"; }
        }

        public override Type TargetType
        {
            get { return typeof(Pages.Settings); }
        }
    }

    /// <summary>
    /// Title defaults to "About". Like Backup and Notifications, this entry targets the
    /// Miscellaneous page type.
    /// </summary>
    public class AboutOptionItem : OptionItem
    {
        public override string Icon
        {
            get { return "about.png"; }
        }

        public override Type TargetType
        {
            get { return typeof(Miscellaneous); }
        }
    }

    /// <summary>
    /// Has no page, because TargetType is null, so a consumer cannot build a page from this entry.
    /// Title defaults to "Logout" and Icon to "logout.png".
    /// </summary>
    public class LogoutOptionItem : OptionItem
    {
        public override Type TargetType
        {
            get { return null; }
        }
    }

    public class ChangePasswordSetupOptionItem : OptionItem
    {
        public override string Icon
        {
            get { return "changepassword.png"; }
        }

        public override string Title
        {
            get
            {
                return "Change Password";
            }
        }

        public override Type TargetType
        {
            get { return typeof(ChangePassword); }
        }
    }

    /// <summary>
    /// Base of every menu entry. Only TargetType must be supplied; Title, Icon, Count, Selected and
    /// Params are virtual, with the defaults below.
    /// </summary>
    public abstract class OptionItem
    {
        /// <summary>
        /// The page type this entry opens. LogoutOptionItem returns null.
        /// </summary>
        public abstract Type TargetType { get; }

        public virtual string Title
        {
            get
            {
                // Uses the runtime type's name, not OptionItem's, so each subclass gets its own
                // default. The last ten characters are dropped without checking that they are
                // "OptionItem": "InvoicesOptionItem" gives "Invoices", and a name shorter than ten
                // characters makes Substring throw ArgumentOutOfRangeException.
                var text = GetType().Name;
                return text.Substring(0, text.Length - "OptionItem".Length);
            }
            // Assignments are accepted and dropped, so a subclass that keeps the default getter
            // always reports the name-derived title. DeliveriesDetailOptionItem overrides both
            // accessors so that it can store one.
            set
            {
            }
        }

        /// <summary>
        /// Plain auto-properties. OptionItem has no change notification, so a bound view is not
        /// told when Count or Selected changes.
        /// </summary>
        public virtual int Count { get; set; }

        public virtual bool Selected { get; set; }

        public virtual string Icon
        {
            get
            {
                // Built from Title on every read: lowercased, every trailing 's' removed, then
                // ".png" appended. "Logout" gives "logout.png". TrimEnd removes all trailing
                // matches, not just one, so a title ending in "ss" would lose both letters.
                return Title.ToLower().TrimEnd('s') + ".png";
            }
        }

        /// <summary>
        /// Evaluated on every read, each time creating a new file image source from the current
        /// Icon value.
        /// </summary>
        public Xamarin.Forms.ImageSource IconSource => Xamarin.Forms.ImageSource.FromFile(Icon);

        /// <summary>
        /// Returns the same kind of source as IconSource from the same file, under a second
        /// property name for bindings.
        /// </summary>
        public Xamarin.Forms.ImageSource ImageSource => Xamarin.Forms.ImageSource.FromFile(Icon);

        /// <summary>
        /// Null unless a subclass sets it. CompanionDetailOptionItem stores its view model here.
        /// </summary>
        public virtual object[] Params { get; set; }
    }
}
