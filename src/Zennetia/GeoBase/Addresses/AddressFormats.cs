namespace Zennetia.GeoBase.Addresses
{
    /// <summary>
    /// The default "AddressFormats" configuration of the address formatter. Format text holds
    /// AddressField names; ',' separates entries and '|' lines.
    /// </summary>
    internal static class AddressFormats
    {
        internal const string Default = @"<AddressFormats>
  <FormatGroups>
    <g name=""simple"">
      <Format type=""default"">
        <LongLine>Building|Number Street, Units|Suburb|City, State PostCode</LongLine>
        <LongLineWithCountry>Building|Number Street, Units|Suburb|City, State PostCode|Country</LongLineWithCountry>
        <ShortLine>Number Street, Units</ShortLine>
        <ShortLineWithCity>Number Street, Units, City</ShortLineWithCity>
      </Format>
    </g>
    <g name=""uk"">
      <Format type=""default"">
        <LongLine>Building|Units, Number Street|Suburb|City|PostCode</LongLine>
        <LongLineWithCountry>Building|Units, Number Street|Suburb|City|PostCode|Country</LongLineWithCountry>
        <ShortLine>Units, Number Street</ShortLine>
        <ShortLineWithCity>Units, Number Street, City</ShortLineWithCity>
      </Format>
    </g>
    <g name=""fr"">
      <Format type=""default"">
        <LongLine>Building|Units|Number Street|Suburb|PostCode City</LongLine>
        <LongLineWithCountry>Building|Units|Number Street|Suburb|PostCode City|Country</LongLineWithCountry>
        <ShortLine>Number Street, Units</ShortLine>
        <ShortLineWithCity>Number Street, Units, City</ShortLineWithCity>
      </Format>
    </g>
    <g name=""numberlast"">
      <Format type=""default"">
        <LongLine>Building|Street Number|Units|Suburb|PostCode City</LongLine>
        <LongLineWithCountry>Building|Street Number|Units|Suburb|PostCode City|Country</LongLineWithCountry>
        <ShortLine>Street Number, Units</ShortLine>
        <ShortLineWithCity>Street Number, Units, City</ShortLineWithCity>
      </Format>
    </g>
  </FormatGroups>
  <FieldGroups>
    <g name=""en"">
      <f type=""Number"" name=""Number""/>
      <f type=""Street"" name=""Street""/>
      <f type=""PostCode"" name=""Postcode""/>
    </g>
    <g name=""us"">
      <f type=""Number"" name=""Number""/>
      <f type=""Street"" name=""Street""/>
      <f type=""PostCode"" name=""ZIP Code""/>
    </g>
    <g name=""de"">
      <f type=""Building"" name=""Gebäude""/>
      <f type=""Units"" name=""Einheiten""/>
      <f type=""Number"" name=""Hausnummer""/>
      <f type=""Street"" name=""Straße""/>
      <f type=""Suburb"" name=""Ortsteil""/>
      <f type=""City"" name=""Ort""/>
      <f type=""County"" name=""Kreis""/>
      <f type=""State"" name=""Land""/>
      <f type=""PostCode"" name=""Postleitzahl""/>
      <f type=""Country"" name=""Staat""/>
    </g>
    <g name=""fr"">
      <f type=""Building"" name=""Bâtiment""/>
      <f type=""Units"" name=""Unités""/>
      <f type=""Number"" name=""Numéro""/>
      <f type=""Street"" name=""Voie""/>
      <f type=""Suburb"" name=""Quartier""/>
      <f type=""City"" name=""Commune""/>
      <f type=""County"" name=""Département""/>
      <f type=""State"" name=""Région""/>
      <f type=""PostCode"" name=""Code postal""/>
      <f type=""Country"" name=""Pays""/>
    </g>
  </FieldGroups>
  <UnitNameGroups>
    <g name=""en"">
      <Unit>Unit</Unit>
      <Floor>Floor</Floor>
    </g>
    <g name=""de"">
      <Unit>Wohnung</Unit>
      <Floor>Etage</Floor>
    </g>
    <g name=""fr"">
      <Unit>Appartement</Unit>
      <Floor>Étage</Floor>
    </g>
  </UnitNameGroups>
  <Countries>
    <c code=""en-US"" name=""USA"" format-group=""simple"" field-group=""us"" unit-name-group=""en""/>
    <c code=""en-CA"" name=""Canada"" format-group=""simple"" field-group=""en"" unit-name-group=""en""/>
    <c code=""en-AU"" name=""Australia"" format-group=""simple"" field-group=""en"" unit-name-group=""en""/>
    <c code=""es-PR"" name=""PuertoRico"" format-group=""simple"" field-group=""us"" unit-name-group=""en""/>
    <c code=""en-GB"" name=""UK"" format-group=""uk"" field-group=""en"" unit-name-group=""en""/>
    <c code=""en-IE"" name=""Ireland"" format-group=""uk"" field-group=""en"" unit-name-group=""en""/>
    <c code=""en-NZ"" name=""NewZealand"" format-group=""uk"" field-group=""en"" unit-name-group=""en""/>
    <c code=""en-ZA"" name=""SouthAfrica"" format-group=""uk"" field-group=""en"" unit-name-group=""en""/>
    <c code=""fr-FR"" name=""France"" format-group=""fr"" field-group=""fr"" unit-name-group=""fr""/>
    <c code=""fr-LU"" name=""Luxembourg"" format-group=""fr"" field-group=""fr"" unit-name-group=""fr""/>
    <c code=""fr-MC"" name=""Monaco"" format-group=""fr"" field-group=""fr"" unit-name-group=""fr""/>
    <c code=""de-DE"" name=""Germany"" format-group=""numberlast"" field-group=""de"" unit-name-group=""de""/>
    <c code=""de-AT"" name=""Austria"" format-group=""numberlast"" field-group=""de"" unit-name-group=""de""/>
    <c code=""de-CH"" name=""Switzerland"" format-group=""numberlast"" field-group=""de"" unit-name-group=""de""/>
    <c code=""de-LI"" name=""Liechtenstein"" format-group=""numberlast"" field-group=""de"" unit-name-group=""de""/>
    <c code=""nl-NL"" name=""Netherlands"" format-group=""numberlast"" field-group=""en"" unit-name-group=""en""/>
    <c code=""nl-BE"" name=""Belgium"" format-group=""numberlast"" field-group=""en"" unit-name-group=""en""/>
    <c code=""da-DK"" name=""Denmark"" format-group=""numberlast"" field-group=""en"" unit-name-group=""en""/>
    <c code=""nb-NO"" name=""Norway"" format-group=""numberlast"" field-group=""en"" unit-name-group=""en""/>
    <c code=""sv-SE"" name=""Sweden"" format-group=""numberlast"" field-group=""en"" unit-name-group=""en""/>
    <c code=""fi-FI"" name=""Finland"" format-group=""numberlast"" field-group=""en"" unit-name-group=""en""/>
    <c code=""it-IT"" name=""Italy"" format-group=""numberlast"" field-group=""en"" unit-name-group=""en""/>
    <c code=""es-ES"" name=""Spain"" format-group=""numberlast"" field-group=""en"" unit-name-group=""en""/>
    <c code=""pt-PT"" name=""Portugal"" format-group=""numberlast"" field-group=""en"" unit-name-group=""en""/>
    <c code=""pl-PL"" name=""Poland"" format-group=""numberlast"" field-group=""en"" unit-name-group=""en""/>
    <c code=""cs-CZ"" name=""CzechRepublic"" format-group=""numberlast"" field-group=""en"" unit-name-group=""en""/>
  </Countries>
</AddressFormats>";
    }
}
