/*
 * Adds three identical Campanha entries to the inherited Campanhas collection, each dated at the
 * moment the object is constructed.
 */
using System;
using Radio.App.Model;

namespace Radio.App.ViewModels.Design
{
    public class CampanhaViewModelDesigner : CampanhaViewModel
    {
        public CampanhaViewModelDesigner()
        {
            // Add needs Campanhas to exist already: base constructors finish before this body
            // runs, and a null collection would throw here.
            Campanhas.Add(new Campanha
                {
                    Data = DateTime.Now,
                    Descricao = "Confira o Lolapalloza com a OBRILOR"
                });

            Campanhas.Add(new Campanha
            {
                Data = DateTime.Now,
                Descricao = "Confira o Lolapalloza com a OBRILOR"
            });

            Campanhas.Add(new Campanha
            {
                Data = DateTime.Now,
                Descricao = "Confira o Lolapalloza com a OBRILOR"
            });

        }
    }
}
