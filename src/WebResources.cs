using System.Web.UI;

// The slideshow buttons' images (blank placeholders), asked for by ActiveStockQuoteWebPart in Pages mode.
[assembly: WebResource("GalvoRix.prev.png", "image/png")]
[assembly: WebResource("GalvoRix.pause.png", "image/png")]
[assembly: WebResource("GalvoRix.play.png", "image/png")]
[assembly: WebResource("GalvoRix.next.png", "image/png")]
