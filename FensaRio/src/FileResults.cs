using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace FensaRio;

[Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
[System.Xml.Serialization.XmlType(AnonymousType = true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
public class DodajPrzesylke
{
    private string idInstalacjiField;

    private string typPrzesylkiField;

    private string idAplikacjiZrodloField;

    private string idAplikacjiCelField;

    private string nazwaField;

    private string opisField;

    private string wersjaField;

    private System.DateTime dataWysField;

    private System.DateTime dataWykOdField;

    private System.DateTime dataWykDoField;

    private bool dataWykDoFieldSpecified;

    private DodajPrzesylkePliki plikiField;

    /// <remarks />
    [XmlElement( Form = XmlSchemaForm.Unqualified)]
    public string IdInstalacji
    {
        get => idInstalacjiField;
        set => idInstalacjiField = value;
    }

    /// <remarks />
    [XmlElement( Form = XmlSchemaForm.Unqualified)]
    public string TypPrzesylki
    {
        get => typPrzesylkiField;
        set => typPrzesylkiField = value;
    }

    /// <remarks />
    [XmlElement(Form = XmlSchemaForm.Unqualified)]
    public string IdAplikacjiZrodlo
    {
        get => idAplikacjiZrodloField;
        set => idAplikacjiZrodloField = value;
    }

    /// <remarks />
    [XmlElement(Form = XmlSchemaForm.Unqualified)]
    public string IdAplikacjiCel
    {
        get => idAplikacjiCelField;
        set => idAplikacjiCelField = value;
    }

    /// <remarks />
    [XmlElement(Form = XmlSchemaForm.Unqualified)]
    public string Nazwa
    {
        get => nazwaField;
        set => nazwaField = value;
    }

    /// <remarks />
    [XmlElement(Form = XmlSchemaForm.Unqualified)]
    public string Opis
    {
        get => opisField;
        set => opisField = value;
    }

    /// <remarks />
    [XmlElement(Form = XmlSchemaForm.Unqualified)]
    public string Wersja
    {
        get => wersjaField;
        set => wersjaField = value;
    }

    /// <remarks />
    [XmlElement(Form = XmlSchemaForm.Unqualified, DataType = "date")]
    public System.DateTime DataWys
    {
        get => dataWysField;
        set => dataWysField = value;
    }

    /// <remarks />
    [XmlElement(Form = XmlSchemaForm.Unqualified, DataType = "date")]
    public System.DateTime DataWykOd
    {
        get => dataWykOdField;
        set => dataWykOdField = value;
    }

    /// <remarks />
    [XmlElement(Form = XmlSchemaForm.Unqualified, DataType = "date")]
    public System.DateTime DataWykDo
    {
        get => dataWykDoField;
        set => dataWykDoField = value;
    }

    /// <remarks />
    [XmlIgnore]
    public bool DataWykDoSpecified
    {
        get => dataWykDoFieldSpecified;
        set => dataWykDoFieldSpecified = value;
    }

    /// <remarks />
    [XmlElement(Form = XmlSchemaForm.Unqualified)]
    public DodajPrzesylkePliki Pliki
    {
        get => plikiField;
        set => plikiField = value;
    }
}

/// <remarks />
[Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
public class DodajPrzesylkePliki
{
    private DodajPrzesylkePlik[] plikField;

    /// <remarks />
    [XmlElement("Plik", Form = XmlSchemaForm.Unqualified)]
    public DodajPrzesylkePlik[] Plik
    {
        get => plikField;
        set => plikField = value;
    }
}

/// <remarks />
[Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
public class DodajPrzesylkePlik
{
    private string nazwaField;

    private string typField;

    /// <remarks />
    [XmlElement(Form = XmlSchemaForm.Unqualified)]
    public string Nazwa
    {
        get => nazwaField;
        set => nazwaField = value;
    }

    /// <remarks />
    [XmlElement(Form = XmlSchemaForm.Unqualified)]
    public string Typ
    {
        get => typField;
        set => typField = value;
    }
}

public class Firma
{
    public Firma()
    {
    }

    public string IDWezla { get; set; }
    public string NazwaSkr { get; set; }
    public string Nazwa1 { get; set; }
    public string Nazwa2 { get; set; }
    public string Adres1 { get; set; }
    public string Adres2 { get; set; }
    public string NIP { get; set; }
    public string ID { get; set; }
    public DateTime? DataLicencjiDo { get; set; }
    public string? IDInstalacji { get; set; }
    public string IDFirmy { get; set; }
    public Oddzialy Oddzialy { get; set; }
    public Punkty Punkty { get; set; }
    public Moduly Moduly { get; set; }
    public Ograniczenia Ograniczenia { get; set; }
}

public class Firmy : List<Firma>
{
    public Firmy()
    {
    }
}

public class Licencja
{
    public Licencja()
    {
    }

    public string? Wersja { get; set; }

    [XmlIgnore] public TypLicencji? Typ { get; }

    [XmlElement(ElementName = "Typ")] public string? TypStr { get; set; }

    [XmlIgnore] public ModelLicencji? Model { get; }

    [XmlElement(ElementName = "Model")] public string? ModelStr { get; set; }

    public DateTime? DataAktualizacjiDo { get; set; }
    public string? IDAplikacji { get; set; }
    public Firmy Firmy { get; set; }
    public Moduly Moduly { get; set; }
    public Ograniczenia Ograniczenia { get; set; }
}

public record LicencjaResult
{
    public LicencjaResult(bool wynik, Licencja licencja, string? blad)
    {
        Wynik = wynik;
        Licencja = licencja;
        Blad = blad;
    }

    public bool Wynik { get; private set; }
    public Licencja? Licencja { get; private set; }
    public string? Blad { get; private set; }
}

public class Modul
{
    public Modul()
    {
    }

    public string Nazwa { get; set; }
    public int IloscUzytkownikow { get; set; }

    [XmlIgnore]
    public bool Dostepny { get; }

    [XmlElement(ElementName = "Dostepny")] public string DostepnyStr { get; set; }

    public string IDModulu { get; set; }
}

public class Moduly : List<Modul>
{
    public Moduly()
    {
    }
}

public class Oddzial
{
    public Oddzial()
    {
    }

    public string? IDWezla { get; set; }
    public string? NazwaSkr { get; set; }
    public string? Nazwa1 { get; set; }
    public string? Nazwa2 { get; set; }
    public string? Adres1 { get; set; }
    public string? Adres2 { get; set; }
    public string? ID { get; set; }
    public string IDOddzialu { get; set; }
    public Punkty Punkty { get; set; }
}

public class Oddzialy : List<Oddzial>
{
    public Oddzialy()
    {
    }
}

public class Ograniczenia : List<Ograniczenie>
{
    public Ograniczenia()
    {
    }
}

public class Ograniczenie
{
    public Ograniczenie()
    {
    }

    public string Nazwa { get; set; }
    public int Ilosc { get; set; }
    public string IDOgraniczenia { get; set; }
}

public class Punkt
{
    public Punkt()
    {
    }

    public string IDWezla { get; set; }
    public string NazwaSkr { get; set; }
    public string? Nazwa1 { get; set; }
    public string? Nazwa2 { get; set; }
    public string? Adres1 { get; set; }
    public string? Adres2 { get; set; }
    public string ID { get; set; }
    public string IDPunktu { get; set; }
}

public class Punkty : List<Punkt>
{
    public Punkty()
    {
    }
}
