using System;

namespace Radio.App.Model
{
    /// <summary>
    /// A campaign notification; Url is the landing page it opens.
    /// </summary>
    public class Campanha
    {
        public string Id { get; set; }

        public string Titulo { get; set; }

        public string Descricao { get; set; }

        public string Url { get; set; }

        public DateTime Data { get; set; }
    }
}
