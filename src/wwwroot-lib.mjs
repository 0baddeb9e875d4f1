// Copies the front-end libraries from node_modules into wwwroot/lib (Font Awesome into wwwroot/css),
// under the paths the pages link.
import { cpSync } from 'node:fs';

const copies = {
  '@popperjs/core/dist': 'popper/dist',
  'bootstrap/dist': 'bootstrap5/dist',
  'bootstrap-icons/font': 'bootstrap-icons/font',
  'htmx.org/dist': 'htmx/dist',
  'jquery/dist': 'jquery/dist',
  'jquery-ui/dist/jquery-ui.min.js': 'jqueryui/jquery-ui.min.js',
  'jquery-ui/dist/themes': 'jqueryui/themes',
  'jquery-validation/dist': 'jquery-validation/dist',
  'jquery-validation-unobtrusive/dist': 'jquery-validation-unobtrusive/dist',
  'quill/dist': 'quill/dist',
  'quill-mention/dist': 'quill-mention/dist',
  'quill-mention/dist/quill.mention.min.js': 'quill-mention/dist/quill.mention.js',
  'select2/dist': 'select2/dist',
  '@microsoft/signalr/dist/browser': 'signalr',
  'tabulator-tables/dist': 'tabulator',
  '@fortawesome/fontawesome-free/css': '../css/font-awesome/css',
  '@fortawesome/fontawesome-free/webfonts': '../css/font-awesome/webfonts',
};

for (const [from, to] of Object.entries(copies)) {
  cpSync(`node_modules/${from}`, `wwwroot/lib/${to}`, { recursive: true });
}
