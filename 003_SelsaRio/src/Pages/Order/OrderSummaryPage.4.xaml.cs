using RestaurantAppV2.Model;
using RestaurantAppV2.Views;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.Json;

namespace SelsaRio.Pages.Order
{
    public partial class OrderSummaryPage : ContentPage, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Sum of Price times Quantity over the summary cart, without AdditionalPriceUnit; an empty
        /// cart gives 0. Recomputed on every read.
        /// </summary>
        public double TotalOrder => ShoppingCartStorage.Instance.Cart_OrderSummary.Sum(p => p.Price * p.Quantity);

        public string TotalOrderString => $"R$ {ShoppingCartStorage.Instance.Cart_OrderSummary.Sum(p => p.Price * p.Quantity):0.00}";

        /// <summary>
        /// Adds the per-unit client fee before multiplying: Price 10, AdditionalPriceUnit 2,
        /// Quantity 3 gives 36, against 30 for TotalOrder.
        /// </summary>
        public double TotalOrderWithClientFee => ShoppingCartStorage.Instance.Cart_OrderSummary.Sum(p => (p.Price + p.AdditionalPriceUnit) * p.Quantity);

        public string TotalOrderStringWithClientFee => $"R$ {ShoppingCartStorage.Instance.Cart_OrderSummary.Sum(p => (p.Price + p.AdditionalPriceUnit) * p.Quantity):0.00}";

        public OrderSummaryPage()
        {
            InitializeComponent();

            var listWithFlag = new List<ProductsToCart>();
            ShoppingCartStorage.Instance.Cart_OrderSummary.ForEach(p =>
            {
                // Sets the flag on the shared cart items themselves, so it stays set on them after
                // this page.
                p.IsVisibleSubTotal = true;
                listWithFlag.Add(p);
            });

            lstOrderSummary.BindingContext = listWithFlag;
            lstOrderSummary.ItemsSource = listWithFlag;

            lblTotalOrder.Text = TotalOrderString;

            lblTipoEntrega.Text = ShoppingCartStorage.Instance.Tipo_Entrega_Retirada;

            // Only an explicit true selects the counter text; false picks the free-delivery
            // deduction text.
            lblAbatimentoNaNotinha.Text = true == ShoppingCartStorage.Instance.clienteRetirarNaLoja ?
                                            "Total a pagar no balcão:" :
                                            "Total a pagar após dedução do Frete Grátis:"
                                            ;

            lblTotalOrderWithClientFee.Text = TotalOrderStringWithClientFee;

            // Page binds to itself.
            BindingContext = this;
        }
    }
}
