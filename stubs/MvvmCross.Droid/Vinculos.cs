// Replacement for MvvmCross's Android data binding (MvvmCross is not served by any registry
// here): each local:MvxBind of a layout ("Target Path; Target Path, Converter=InvertedVisibility")
// ties a view to a property path of its source, following PropertyChanged. Targets: Text (two-way
// on edit texts), Click (a command), Visibility (true shows), Checked and Progress (two-way),
// Enabled, ItemsSource and ItemClick (MvxListView, whose items use local:MvxItemTemplate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Droid.Views;

namespace MvvmCross.Binding.Droid
{
    internal sealed class MvxBinder
    {
        private readonly object _fonte;
        private readonly List<Vinculo> _vinculos = new List<Vinculo>();
        /// <summary>
        /// The binding carrying a value now, so the view's or the source's echo of it is not
        /// carried back.
        /// </summary>
        private Vinculo _emCurso;

        public MvxBinder(XElement layout, View raiz, object fonte)
        {
            _fonte = fonte;
            Percorrer(layout, raiz);

            if (_fonte is INotifyPropertyChanged notificador)
                notificador.PropertyChanged += Fonte_PropertyChanged;
            foreach (var vinculo in _vinculos)
                Atualizar(vinculo);
        }

        public void Desfazer()
        {
            if (_fonte is INotifyPropertyChanged notificador)
                notificador.PropertyChanged -= Fonte_PropertyChanged;
        }

        private void Percorrer(XElement elemento, View view)
        {
            var lista = view as MvxListView;
            var modelo = elemento.Attributes().FirstOrDefault(a => a.Name.LocalName == "MvxItemTemplate");
            if (lista != null && modelo != null)
                lista.ItemTemplateId = view.Context.Resources.GetIdentifier(modelo.Value.Substring("@layout/".Length), "layout", null);

            var vinculos = elemento.Attributes().FirstOrDefault(a => a.Name.LocalName == "MvxBind");
            if (vinculos != null)
            {
                foreach (var texto in vinculos.Value.Split(';').Select(t => t.Trim()).Where(t => t.Length > 0))
                    Vincular(view, texto);
            }

            if (view is ViewGroup grupo && lista == null)
            {
                var filhos = elemento.Elements().ToList();
                for (var i = 0; i < grupo.ChildCount; i++)
                    Percorrer(filhos[i], grupo.GetChildAt(i));
            }
        }

        private void Vincular(View view, string texto)
        {
            // Only InvertedVisibility is recognized, by name anywhere after the first comma; other
            // converters and options such as Mode are ignored, where MvvmCross applies the
            // converter and mode named.
            var partes = texto.Split(',');
            var alvoECaminho = partes[0].Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var vinculo = new Vinculo
            {
                View = view,
                Alvo = alvoECaminho[0],
                Caminho = alvoECaminho[1].Trim().Split('.'),
                Invertido = partes.Skip(1).Any(p => p.Contains("InvertedVisibility")),
            };
            _vinculos.Add(vinculo);

            switch (vinculo.Alvo)
            {
                case "Click":
                    view.Click += (s, e) => Executar(Ler(vinculo.Caminho) as ICommand, null);
                    break;
                case "Text":
                    if (view is EditText edicao)
                        edicao.TextChanged += (s, e) => Escrever(vinculo, edicao.Text);
                    break;
                case "Checked":
                    ((CompoundButton)view).CheckedChange += (s, e) => Escrever(vinculo, e.IsChecked);
                    break;
                case "Progress":
                    ((SeekBar)view).ProgressChanged += (s, e) => Escrever(vinculo, e.Progress);
                    break;
                case "ItemClick":
                    ((MvxListView)view).ItemClick += (s, e) => Executar(Ler(vinculo.Caminho) as ICommand, ((MvxListView)view).Item(e.Position));
                    break;
            }
        }

        private static void Executar(ICommand comando, object parametro)
        {
            if (comando != null && comando.CanExecute(parametro))
                comando.Execute(parametro);
        }

        /// <summary>
        /// A change of the path's first property refreshes its bindings; paths through a plain
        /// object (Ouvinte.Nome) are read again on every change of the source.
        /// </summary>
        private void Fonte_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change of the source refreshes every multi-step binding, and changes raised by
            // the inner object are not followed, while MvvmCross listens at each step of a path.
            foreach (var vinculo in _vinculos.Where(v => v.Caminho[0] == e.PropertyName || v.Caminho.Length > 1).ToList())
                Atualizar(vinculo);
        }

        private void Atualizar(Vinculo vinculo)
        {
            if (vinculo == _emCurso)
                return;

            var valor = Ler(vinculo.Caminho);
            var anterior = _emCurso;
            _emCurso = vinculo;
            try
            {
                switch (vinculo.Alvo)
                {
                    case "Text":
                        ((TextView)vinculo.View).Text = Convert.ToString(valor, CultureInfo.CurrentCulture);
                        break;
                    case "Visibility":
                        vinculo.View.Visibility = Verdadeiro(valor) != vinculo.Invertido ? ViewStates.Visible : ViewStates.Gone;
                        break;
                    case "Enabled":
                        vinculo.View.Enabled = Verdadeiro(valor);
                        break;
                    case "Checked":
                        ((CompoundButton)vinculo.View).Checked = Verdadeiro(valor);
                        break;
                    case "Progress":
                        ((ProgressBar)vinculo.View).Progress = Convert.ToInt32(valor, CultureInfo.InvariantCulture);
                        break;
                    case "ItemsSource":
                        ((MvxListView)vinculo.View).ItemsSource = valor as IEnumerable;
                        break;
                }
            }
            finally
            {
                _emCurso = anterior;
            }
        }

        private static bool Verdadeiro(object valor)
        {
            return valor is bool booleano ? booleano : valor is string texto ? texto.Length > 0 : valor != null;
        }

        private object Ler(string[] caminho)
        {
            var objeto = _fonte;
            foreach (var nome in caminho)
                objeto = objeto?.GetType().GetProperty(nome)?.GetValue(objeto);
            return objeto;
        }

        private void Escrever(Vinculo vinculo, object valor)
        {
            if (vinculo == _emCurso)
                return;

            var objeto = Ler(vinculo.Caminho.Take(vinculo.Caminho.Length - 1).ToArray());
            var propriedade = objeto?.GetType().GetProperty(vinculo.Caminho.Last());
            if (propriedade == null)
                return;

            var tipo = Nullable.GetUnderlyingType(propriedade.PropertyType) ?? propriedade.PropertyType;
            var anterior = _emCurso;
            _emCurso = vinculo;
            try
            {
                propriedade.SetValue(objeto, Convert.ChangeType(valor, tipo, CultureInfo.InvariantCulture));
            }
            finally
            {
                _emCurso = anterior;
            }
        }

        private sealed class Vinculo
        {
            public View View;
            public string Alvo;
            public string[] Caminho;
            public bool Invertido;
        }
    }
}

namespace MvvmCross.Binding.Droid.Views
{
    /// <summary>
    /// A list whose items are built from its item template, each bound to its item.
    /// </summary>
    public class MvxListView : ListView
    {
        private IEnumerable _itens;
        private readonly List<MvxBinder> _vinculosItens = new List<MvxBinder>();

        public MvxListView(Context context) : base(context)
        {
        }

        public int ItemTemplateId { get; set; }

        public IEnumerable ItemsSource
        {
            get { return _itens; }
            set
            {
                if (_itens is INotifyCollectionChanged antiga)
                    antiga.CollectionChanged -= Itens_CollectionChanged;
                _itens = value;
                if (_itens is INotifyCollectionChanged nova)
                    nova.CollectionChanged += Itens_CollectionChanged;
                Recriar();
            }
        }

        public object Item(int posicao)
        {
            return _itens?.Cast<object>().ElementAtOrDefault(posicao);
        }

        private void Itens_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Recriar();
        }

        private void Recriar()
        {
            _vinculosItens.ForEach(v => v.Desfazer());
            _vinculosItens.Clear();
            RemoveAllViews();
            if (_itens == null)
                return;

            foreach (var item in _itens)
            {
                // Each item becomes a child view with its own binder, not an adapter row as in
                // MvvmCross's list, and Recriar rebuilds them all on any collection change.
                var view = LayoutInflater.From(Context).Inflate(ItemTemplateId, null);
                _vinculosItens.Add(new MvxBinder(LayoutInflater.CarregarLayout(Context, ItemTemplateId), view, item));
                AddView(view);
            }
        }
    }
}
