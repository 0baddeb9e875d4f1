// The RPA parameter form: the value input follows the chosen type (text, number, password, a
// checkbox for Boolean, login and password for Credential), for the parameter's own value and for
// each agent's value in the agent table, whose rows addRow adds and deleteAgentRow removes.

function selectedParameterType(types) {
    const select = document.getElementById('RpaParameter_Type');
    return types[Number(select.value)] ?? select.value;
}

// Shows the inputs of the type in one value block; a block whose type changed starts empty.
function showValueControls(block, type, keepValue) {
    const $block = $(block);
    const $value = $block.find('.input-value');
    const $checkbox = $block.find('.checkbox-block input[type="checkbox"]');
    $block.find('.auth-block').toggle(type === 'Credential');
    $block.find('.checkbox-block').toggle(type === 'Boolean');
    $value.toggle(type !== 'Credential' && type !== 'Boolean');
    $value.attr('type', type === 'Password' ? 'password' : type === 'Integer' ? 'number' : 'text');
    if (!keepValue) {
        $value.val('');
        $block.find('.input-login, .input-password').val('');
        $checkbox.prop('checked', false);
    }
    if (type === 'Boolean') {
        $checkbox.prop('checked', String($value.val()).toLowerCase() === 'true');
        $value.val(String($checkbox.prop('checked')));
    }
}

// Called on the type's change and, with initial true, when the page opens (the values stay).
function ChangeValueControlType(types, initial) {
    const type = selectedParameterType(types);
    $('#DataForm .value-controls').not('#valueControls').each((_, block) => showValueControls(block, type, initial === true));
}

// Gives the agent rows' inputs the indices the form binds (AgentParameterList[i].AgentId, ...).
function renumberAgentRows() {
    $('#agentTable tbody tr').each((i, row) => {
        $(row).find('.data-agent-select select').attr('name', `AgentParameterList[${i}].AgentId`).attr('id', `AgentParameterList_${i}__AgentId`);
        $(row).find('.input-value').attr('name', `AgentParameterList[${i}].Value`);
        $(row).find('.input-login').attr('name', `AgentParameterList[${i}].AuthLogin`);
        $(row).find('.input-password').attr('name', `AgentParameterList[${i}].AuthPassword`);
        $(row).find('.checkbox-block input[type="checkbox"]').attr('id', `row_checkbox_${i}`);
        $(row).find('.checkbox-block label').attr('for', `row_checkbox_${i}`);
    });
}

function addRow(types) {
    const row = $('<tr>');
    const agents = $('#agentSelectList').clone().removeAttr('id').show();
    row.append($('<td class="data-agent-select">').append(agents));
    const value = $('#valueControls').clone().removeAttr('id').show();
    row.append($('<td class="data-value">').append(value));
    row.append($('<td class="data-agent-button"><input type="button" value="X" class="btn btn-secondary" onclick="deleteAgentRow(this);" /></td>'));
    $('#agentTable tbody').append(row);
    renumberAgentRows();
    showValueControls(value, selectedParameterType(types), false);
}

function deleteAgentRow(button) {
    $(button).closest('tr').remove();
    renumberAgentRows();
}
