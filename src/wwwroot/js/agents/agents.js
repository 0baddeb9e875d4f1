// Agent edit: the "with credential" box shows the block of the given id (login, password, screen size)
// while it is ticked and hides it otherwise.
function withCredentialChecked(id) {
    document.getElementById(id).style.display = document.getElementById('Agent_WithCredential').checked ? 'block' : 'none';
}
